/*
 * Tests BRIVOBEX's HDataGrid without ever showing it on screen. A subclass exposes the protected
 * key and mouse handlers, MakeGrid builds a 300 by 200 grid with a proportional Name column and a
 * Size column of width 80, and Names reads the first cell of each row. The tests cover sorting at
 * every tree level, expanding rows by clicking, in-place editing with the trailing empty row, and
 * deleting with the Delete key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BRIVOBEX;
using Xunit;

namespace MemPro.Tests
{
    public class HDataGridTests
    {
        // Like MemPro's MemoryValue: compares by its number, shows a text that sorts otherwise.
        class Bytes : ITextObject, IComparable
        {
            public long m_Value;
            public Bytes(long value) { m_Value = value; }
            /// <summary>
            /// Text gives 900 as "900 B", 2048 as "2 KB" and 10240 as "10 KB". As strings "10 KB"
            /// sorts before "2 KB", so only CompareTo gives the numeric order.
            /// </summary>
            public string Text { get { return m_Value >= 1024 ? m_Value / 1024 + " KB" : m_Value + " B"; } set { } }
            /// <summary>
            /// Returns -1 for anything that is not Bytes, which orders this value first.
            /// </summary>
            public int CompareTo(object obj) { Bytes b = obj as Bytes; return b == null ? -1 : m_Value.CompareTo(b.m_Value); }
        }

        class Grid : HDataGrid
        {
            /// <summary>
            /// Calls the protected handlers directly, so no window or input is needed.
            /// </summary>
            public void Press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
            public void LeftDown(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        }

        static Grid MakeGrid()
        {
            // The column title panel is hidden, and the tests click at y 2 to hit the first row.
            Grid grid = new Grid { Size = new System.Drawing.Size(300, 200), ColumnTitlePanelVisible = false };
            grid.Add(new Column("Name", 100, Column.EWidthMode.eProportion));
            grid.Add(new Column("Size", 80));
            return grid;
        }

        static string[] Names(IEnumerable<Row> rows) { return rows.Select(r => (string)r.Cells[0].Value).ToArray(); }

        [Fact]
        public void SortsEveryLevelByComparableValuesAndKeepsTheSortOnRefresh()
        {
            Grid grid = MakeGrid();
            Row parent = new Row("p", new Bytes(900));
            parent.Rows.Add(new Row("c1", new Bytes(2048)));
            parent.Rows.Add(new Row("c2", new Bytes(10240)));
            grid.Rows.Add(parent);
            grid.Rows.Add(new Row("q", new Bytes(2048)));
            grid.Rows.Add(new Row("r", new Bytes(10240)));

            // true sorts Size descending by value, giving r 10240, q 2048, p 900. The children
            // under p are sorted the same way.
            grid.Sort(1, true);
            Assert.Equal(new[] { "r", "q", "p" }, Names(grid.Rows));
            Assert.Equal(new[] { "c2", "c1" }, Names(parent.Rows));

            // The sort is set ascending before s is added. RefreshDataGrid applies it again,
            // placing s (1000) between p (900) and q (2048).
            grid.Sort(1, false);
            grid.Rows.Add(new Row("s", new Bytes(1000)));
            grid.RefreshDataGrid();
            Assert.Equal(new[] { "p", "s", "q", "r" }, Names(grid.Rows));
        }

        [Fact]
        public void ChildRowsShowWhileExpanded()
        {
            Grid grid = MakeGrid();
            Row parent = new Row("p");
            Row child = new Row("c");
            Row grandchild = new Row("g");
            child.Rows.Add(grandchild);
            parent.Rows.Add(child);
            grid.Rows.Add(parent);
            grid.Rows.Add(new Row("q"));
            Assert.Equal(new[] { "p", "q" }, Names(grid.VisibleRows));

            grid.LeftDown(6, 2); // the expand box of the first row
            Assert.Equal(new[] { "p", "c", "q" }, Names(grid.VisibleRows));
            grid.LeftDown(60, 2); // the text of the first row only selects it
            // A click on the text must not collapse the row.
            Assert.True(parent.Expanded);
            grid.LeftDown(6, 2);
            Assert.Equal(new[] { "p", "q" }, Names(grid.VisibleRows));

            // ScrollIntoView expands every ancestor of the hidden row, here p and c.
            grid.ScrollIntoView(grandchild);
            Assert.Equal(new[] { "p", "c", "g", "q" }, Names(grid.VisibleRows));
        }

        [Fact]
        public void EditingACellRaisesCellChangedAndTheEmptyRowMakesANewRow()
        {
            Grid grid = MakeGrid();
            grid.AddEmptyRow = true;
            grid.CanRenameCell = true;
            grid.ReadOnly = false;
            grid.SelectNextCellAfterEdit = true;
            // The new RowCollection is assigned after AddEmptyRow is set. After a is inserted and
            // the grid refreshed, there are two rows: a and the empty row.
            grid.Rows = new RowCollection();
            grid.Rows.Insert(0, new Row("a"));
            grid.RefreshDataGrid();
            Assert.Equal(2, grid.Rows.Count);
            List<ColRow> changed = new List<ColRow>();
            grid.CellChanged += cells => changed.AddRange(cells);
            // The grid edits through its single child TextBox.
            TextBox box = grid.Controls.OfType<TextBox>().Single();

            grid.BeginEdit(grid.Rows[0], 0);
            box.Text = "b";
            // EndEdit(false) discards the text, so the value stays "a" and CellChanged does not
            // fire.
            grid.EndEdit(false);
            Assert.Equal("a", grid.Rows[0].Cells[0].Value);
            Assert.Empty(changed);

            grid.BeginEdit(grid.Rows[0], 0);
            box.Text = "b";
            // Committing stores "b", raises CellChanged for that one cell, and moves selection to
            // the next row because SelectNextCellAfterEdit is set.
            grid.EndEdit(true);
            Assert.Equal("b", grid.Rows[0].Cells[0].Value);
            Assert.Equal(grid.Rows[0], changed.Single().Row);
            Assert.Equal(grid.Rows[1], grid.SelectedRow);

            // Committing into the empty row turns it into a real row and appends a new empty row
            // with no cells, so the count becomes 3.
            grid.BeginEdit(grid.Rows[1], 0);
            box.Text = "c";
            grid.EndEdit(true);
            Assert.Equal(3, grid.Rows.Count);
            Assert.Equal("c", grid.Rows[1].Cells[0].Value);
            Assert.Empty(grid.Rows[2].Cells);
        }

        [Fact]
        public void DeleteRemovesTheSelectedRowAndRaisesRowRemoved()
        {
            Grid grid = MakeGrid();
            Row parent = new Row("p");
            parent.Rows.Add(new Row("c0"));
            Row child = new Row("c1");
            parent.Rows.Add(child);
            grid.Rows.Add(parent);
            List<Tuple<Row, int>> removed = new List<Tuple<Row, int>>();
            grid.RowRemoved += (parent_row, index) => removed.Add(Tuple.Create(parent_row, index));
            grid.SelectedRow = child;

            // Delete does nothing while CanAddRemoveRows is off.
            grid.Press(Keys.Delete);
            Assert.Empty(removed);

            grid.CanAddRemoveRows = true;
            grid.ReadOnly = false;
            grid.Press(Keys.Delete);
            // RowRemoved receives the parent and the index the child had, 1.
            Assert.Equal(Tuple.Create(parent, 1), removed.Single());
            Assert.Equal(new[] { "c0" }, Names(parent.Rows));
        }
    }
}
