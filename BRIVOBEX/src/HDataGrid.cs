/*
 * Draws a tree of rows as a flat, scrollable, owner-drawn list with columns, sorting, in-place
 * editing and row removal. Rows nest through RowCollection, and each row records the collection
 * holding it. A change anywhere in the tree climbs that chain to the grid's top-level collection
 * and calls RowsChanged, which drops the cached VisibleRows list and repaints. VisibleRows
 * flattens the expanded part of the tree depth first, and painting, hit testing, scrolling and
 * editing all index into that flat list from m_TopIndex. Column pixel positions are recomputed by
 * LayoutColumns before each paint, mouse press and edit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("MemPro.Tests")]

namespace BRIVOBEX
{
    /// <summary>
    /// A cell value that makes its own text, such as a memory figure shown in the current units.
    /// </summary>
    public interface ITextObject
    {
        /// <summary>
        /// EndEdit writes edited text back through this setter, so the cell keeps its object
        /// instead of getting a plain string.
        /// </summary>
        string Text { get; set; }
    }

    /// <summary>
    /// The user removed a row. parent_row is null for a top-level row, index is where it stood.
    /// </summary>
    public delegate void RowRemovedHandler(Row parent_row, int index);

    /// <summary>
    /// The user edited the given cells.
    /// </summary>
    public delegate void CellChangedHandler(ICollection<ColRow> sel_cells);

    /// <summary>
    /// One cell: shown as the value's ITextObject.Text, or its ToString.
    /// </summary>
    public class Cell
    {
        public Cell(object value)
        {
            Value = value;
        }

        public object Value { get; set; }

        /// <summary>
        /// Gives the text used for drawing, editing and comparing: "" for null, Text for an
        /// ITextObject, otherwise ToString.
        /// </summary>
        internal static string TextOf(object value)
        {
            if (value == null)
            {
                return "";
            }
            ITextObject text_object = value as ITextObject;
            return text_object != null ? text_object.Text : value.ToString();
        }
    }

    /// <summary>
    /// A cell of the grid: column index and row.
    /// </summary>
    public struct ColRow
    {
        public ColRow(int col, Row row)
        {
            Col = col;
            Row = row;
        }

        public int Col { get; }
        public Row Row { get; }
    }

    /// <summary>
    /// A fixed column is Width pixels wide; proportion columns share what the fixed ones leave.
    /// </summary>
    public class Column
    {
        public enum EWidthMode
        {
            eFixed,
            eProportion,
        }

        /// <summary>
        /// These are pixels from the grid's left edge, written by LayoutColumns and read by drawing
        /// and hit tests; they hold the last layout until it runs again.
        /// </summary>
        internal int m_Left;
        internal int m_DrawWidth;

        public Column()
        {
        }

        public Column(string title, int width = 100, EWidthMode width_mode = EWidthMode.eFixed)
        {
            Title = title;
            Width = width;
            WidthMode = width_mode;
        }

        public string Title { get; set; } = "";
        public int Width { get; set; } = 100;
        public EWidthMode WidthMode { get; set; } = EWidthMode.eFixed;
    }

    /// <summary>
    /// A row of cells with its own child rows, shown under it while it is expanded.
    /// </summary>
    public class Row
    {
        /// <summary>
        /// A row may have fewer cells than the grid has columns; ValueAt returns null past the end,
        /// and EndEdit pads with null cells when needed.
        /// </summary>
        private List<Cell> m_Cells = new List<Cell>();
        private RowCollection m_Rows;
        private bool m_Expanded;
        /// <summary>
        /// Set by RowCollection on insert and cleared on removal; Parent and Grid are both derived
        /// from it.
        /// </summary>
        internal RowCollection m_Collection;

        /// <summary>
        /// Each value becomes one cell in column order. The child collection is owned by this row,
        /// so rows added to it report this row as their Parent.
        /// </summary>
        public Row(params object[] values)
        {
            m_Rows = new RowCollection(this);
            foreach (object value in values)
            {
                m_Cells.Add(new Cell(value));
            }
        }

        public List<Cell> Cells { get { return m_Cells; } }
        public RowCollection Rows { get { return m_Rows; } }
        public Row Parent { get { return m_Collection != null ? m_Collection.Owner : null; } }
        public object Tag { get; set; }

        public bool Expanded
        {
            get { return m_Expanded; }
            // The grid is notified even when the value does not change. The grid only drops its
            // visible-row cache here; the grid's own callers run UpdateScrollBar after toggling.
            set
            {
                m_Expanded = value;
                if (Grid != null)
                {
                    Grid.RowsChanged();
                }
            }
        }

        public int Depth
        {
            // Counts ancestors by walking up on every call: a top-level row is 0 and its child is
            // 1.
            get
            {
                int depth = 0;
                for (Row row = Parent; row != null; row = row.Parent)
                {
                    ++depth;
                }
                return depth;
            }
        }

        /// <summary>
        /// Null for a row in no collection, or in a tree not attached to a grid.
        /// </summary>
        internal HDataGrid Grid { get { return m_Collection != null ? m_Collection.Grid : null; } }

        internal object ValueAt(int col)
        {
            return col < m_Cells.Count ? m_Cells[col].Value : null;
        }
    }

    /// <summary>
    /// The rows of a grid or the child rows of a row. Every change is shown by the grid that holds it.
    /// </summary>
    public class RowCollection : Collection<Row>
    {
        /// <summary>
        /// Set only for a row's child collection. The grid's top-level collection has no owner and
        /// uses m_Grid instead, which the HDataGrid.Rows setter assigns.
        /// </summary>
        private Row m_Owner;
        internal HDataGrid m_Grid;

        public RowCollection()
        {
        }

        internal RowCollection(Row owner)
        {
            m_Owner = owner;
        }

        public Row Owner { get { return m_Owner; } }

        /// <summary>
        /// A child collection asks its owner row, which asks its own collection, up to the
        /// top-level collection that knows the grid.
        /// </summary>
        internal HDataGrid Grid { get { return m_Owner != null ? m_Owner.Grid : m_Grid; } }

        protected override void InsertItem(int index, Row item)
        {
            // The link is set before the base insert, so Changed can already resolve the grid.
            item.m_Collection = this;
            base.InsertItem(index, item);
            Changed();
        }

        protected override void SetItem(int index, Row item)
        {
            // The replaced row is detached so its Parent and Grid no longer point here.
            this[index].m_Collection = null;
            item.m_Collection = this;
            base.SetItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].m_Collection = null;
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            foreach (Row row in this)
            {
                row.m_Collection = null;
            }
            base.ClearItems();
            Changed();
        }

        /// <summary>
        /// Stable sort of these rows and of every child collection.
        /// </summary>
        internal void Sort(Comparison<Row> comparison)
        {
            // OrderBy is a stable sort, so rows with equal values keep their order. Items is
            // modified directly to bypass the overrides: no Changed fires per row and each row's
            // m_Collection stays as it is. Every child collection sorts recursively and raises its
            // own Changed.
            List<Row> sorted = Items.OrderBy(row => row, Comparer<Row>.Create(comparison)).ToList();
            Items.Clear();
            foreach (Row row in sorted)
            {
                Items.Add(row);
                row.Rows.Sort(comparison);
            }
            Changed();
        }

        private void Changed()
        {
            HDataGrid grid = Grid;
            if (grid != null)
            {
                grid.RowsChanged();
            }
        }
    }

    /// <summary>
    /// Owner-drawn grid of rows with expandable child rows, sortable columns, cell editing and
    /// row removal.
    /// </summary>
    public class HDataGrid : UserControl
    {
        /// <summary>
        /// Pixels of indent per tree level, and also the width reserved for the expand glyph.
        /// </summary>
        private const int m_Indent = 16;
        private List<Column> m_Columns = new List<Column>();
        private RowCollection m_Rows;
        /// <summary>
        /// Null means stale; the VisibleRows getter rebuilds it on the next read.
        /// </summary>
        private List<Row> m_VisibleRows;
        /// <summary>
        /// Set while flattening, when any listed row has children. Every row then gets one extra
        /// indent so the glyph column lines up.
        /// </summary>
        private bool m_HasChildRows;
        /// <summary>
        /// Index into VisibleRows of the first row drawn under the header.
        /// </summary>
        private int m_TopIndex;
        private VScrollBar m_VScroll = new VScrollBar();
        private bool m_ScrollVisible;
        private Row m_SelectedRow;
        private int m_SelectedCol;
        private int m_SortColumn = -1;
        private bool m_SortDescending;
        private bool m_AddEmptyRow;
        /// <summary>
        /// The trailing blank row that AddEmptyRow keeps last in the top-level collection. It is
        /// always the same object until the user types into it.
        /// </summary>
        private Row m_EmptyRow;
        private TextBox m_EditBox = new TextBox();
        private bool m_Editing;
        /// <summary>
        /// The cell being edited, held so that EndEdit still knows it after the selection moves.
        /// </summary>
        private ColRow m_EditCell;

        public event RowRemovedHandler RowRemoved;
        public event CellChangedHandler CellChanged;

        public HDataGrid()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            Rows = new RowCollection();
            m_VScroll.Dock = DockStyle.Right;
            m_VScroll.Visible = false;
            // The scroll bar sets m_TopIndex directly; SetTopIndex sets the bar back to the same
            // value.
            m_VScroll.ValueChanged += (sender, e) => { m_TopIndex = m_VScroll.Value; Invalidate(); };
            Controls.Add(m_VScroll);
            m_EditBox.Visible = false;
            m_EditBox.KeyDown += EditBoxKeyDown;
            // Leaving the edit box commits its text, the same as pressing Enter.
            m_EditBox.LostFocus += (sender, e) => EndEdit(true);
            Controls.Add(m_EditBox);
        }

        #region Properties
        public RowCollection Rows
        {
            get { return m_Rows; }
            // The old collection is detached so its later changes no longer repaint this grid.
            // Clearing m_EmptyRow makes EnsureEmptyRow create a fresh empty row in the new
            // collection.
            set
            {
                if (m_Rows != null)
                {
                    m_Rows.m_Grid = null;
                }
                m_Rows = value;
                m_Rows.m_Grid = this;
                m_EmptyRow = null;
                RefreshDataGrid();
            }
        }

        public List<Column> Columns { get { return m_Columns; } }
        /// <summary>
        /// Changing the row keeps the selected column. Nothing checks that the row is in this grid,
        /// and nothing scrolls to it.
        /// </summary>
        public Row SelectedRow { get { return m_SelectedRow; } set { SelectCell(value, m_SelectedCol); } }

        /// <summary>
        /// Keeps an empty row at the end; the user types a new row into it.
        /// </summary>
        public bool AddEmptyRow
        {
            get { return m_AddEmptyRow; }
            // Turning the option off removes the empty row. Turning it on lets EnsureEmptyRow
            // append one.
            set
            {
                m_AddEmptyRow = value;
                if (!value && m_EmptyRow != null)
                {
                    m_Rows.Remove(m_EmptyRow);
                    m_EmptyRow = null;
                }
                EnsureEmptyRow();
            }
        }

        public bool AlternateRowColours { get; set; } = true;
        public bool CanAddRemoveRows { get; set; }
        public bool CanRenameCell { get; set; }
        public bool CanSortByColumn { get; set; } = true;
        public bool ColumnTitlePanelVisible { get; set; } = true;
        public bool HighlightSelectedRow { get; set; } = true;
        public int HorizontalTextOffset { get; set; } = 4;
        public bool PadEmptyRows { get; set; }
        public bool ReadOnly { get; set; } = true;
        public int RowHeightPadding { get; set; } = 3;
        public Color SelectedCellColour { get; set; } = Color.FromArgb(188, 180, 250);
        public Color SelectedRowColour { get; set; } = Color.FromArgb(210, 210, 255);
        public bool SelectNextCellAfterEdit { get; set; }
        public bool ShowSelectBox { get; set; }

        // Stored only: nothing here resizes, moves or slides cells, or shows a row title panel.
        public bool CanResizeColumnTitleBar { get; set; }
        public bool CanResizeRows { get; set; }
        public bool CanResizeRowTitleBar { get; set; }
        public bool ClearSelectionOnMouseLeave { get; set; }
        public bool HighlightRow { get; set; }
        public bool MoveCellsEnabled { get; set; }
        public bool RowTitelPanelVisible { get; set; }
        public bool ScrollColumnsHorz { get; set; }
        public bool SlideDrag { get; set; }
        #endregion

        #region Rows
        public void Add(Column column)
        {
            m_Columns.Add(column);
            Invalidate();
        }

        /// <summary>
        /// Call after changing the rows: keeps the empty row last, applies the current sort and
        /// redraws.
        /// </summary>
        public void RefreshDataGrid()
        {
            ApplySort();
            EnsureEmptyRow();
            m_VisibleRows = null;
            UpdateScrollBar();
        }

        /// <summary>
        /// Sorts every level of rows by the values in the column: IComparable values of one type
        /// by CompareTo, others by their text.
        /// </summary>
        public void Sort(int column, bool descending)
        {
            m_SortColumn = column;
            m_SortDescending = descending;
            RefreshDataGrid();
        }

        /// <summary>
        /// Nulls sort first: null against a value gives 0 - 1 = -1, and two nulls give 0. Values of
        /// the same IComparable type use CompareTo, so the ints 5 and 10 order 5 first, where text
        /// would put "10" first. Mixed types compare as text, case-insensitively, so the int 5 and
        /// the string "5" are equal.
        /// </summary>
        public static int CompareValues(object a, object b)
        {
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            if (a is IComparable && a.GetType() == b.GetType())
            {
                return ((IComparable)a).CompareTo(b);
            }
            return string.Compare(Cell.TextOf(a), Cell.TextOf(b), StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Removes the row as the user does, and raises RowRemoved.
        /// </summary>
        public void RemoveRow(Row row)
        {
            // The row must be in a collection, since rows is used without a check. The visible
            // index is read before removal so the row that moves into that slot can be selected.
            // With A, B, C shown, removing C selects B; a row hidden under a collapsed parent
            // gives -1, which clears the selection. RowRemoved reports the index within the row's
            // own collection, not the visible index.
            int visible_index = VisibleRows.IndexOf(row);
            RowCollection rows = row.m_Collection;
            Row parent = row.Parent;
            int index = rows.IndexOf(row);
            rows.RemoveAt(index);
            EnsureEmptyRow();
            if (m_SelectedRow == row)
            {
                m_SelectedRow = null;
                if (visible_index >= 0 && VisibleRows.Count != 0)
                {
                    m_SelectedRow = VisibleRows[Math.Min(visible_index, VisibleRows.Count - 1)];
                }
            }
            if (RowRemoved != null)
            {
                RowRemoved(parent, index);
            }
        }

        /// <summary>
        /// Expands the row's parents and scrolls until the row shows.
        /// </summary>
        public void ScrollIntoView(Row row)
        {
            // Each expansion drops the cache. UpdateScrollBar then rebuilds the list and the
            // scroll range before the index is looked up. With PageRows 10 and top 0, index 15
            // sets top 6, so rows 6 to 15 show with this row last. A row outside the grid gives -1
            // and nothing scrolls.
            for (Row parent = row.Parent; parent != null; parent = parent.Parent)
            {
                if (!parent.Expanded)
                {
                    parent.Expanded = true;
                }
            }
            UpdateScrollBar();
            int index = VisibleRows.IndexOf(row);
            if (index >= 0 && index < m_TopIndex)
            {
                SetTopIndex(index);
            }
            else if (index >= m_TopIndex + PageRows)
            {
                SetTopIndex(index - PageRows + 1);
            }
        }

        /// <summary>
        /// The scroll bar is left as it is here; OnPaint sees the null cache and calls
        /// UpdateScrollBar.
        /// </summary>
        internal void RowsChanged()
        {
            m_VisibleRows = null;
            Invalidate();
        }

        internal List<Row> VisibleRows
        {
            get
            {
                // The list is built in depth-first preorder: children follow their parent
                // directly, and only when the parent is expanded.
                if (m_VisibleRows == null)
                {
                    m_VisibleRows = new List<Row>();
                    m_HasChildRows = false;
                    AddVisibleRows(m_Rows);
                }
                return m_VisibleRows;
            }
        }

        private void AddVisibleRows(RowCollection rows)
        {
            foreach (Row row in rows)
            {
                m_VisibleRows.Add(row);
                if (row.Rows.Count != 0)
                {
                    m_HasChildRows = true;
                    if (row.Expanded)
                    {
                        AddVisibleRows(row.Rows);
                    }
                }
            }
        }

        private void ApplySort()
        {
            // A negative column means no sort has been chosen, so rows keep the order they were
            // added in.
            if (m_SortColumn < 0)
            {
                return;
            }
            // Only the top-level empty row is taken out, so the sort does not place it among the
            // data; RefreshDataGrid re-adds it at the end.
            if (m_EmptyRow != null)
            {
                m_Rows.Remove(m_EmptyRow);
            }
            int col = m_SortColumn;
            // Descending negates every comparison. Because the sort is stable, ties keep their
            // original order in both directions.
            int sign = m_SortDescending ? -1 : 1;
            m_Rows.Sort((a, b) => sign * CompareValues(a.ValueAt(col), b.ValueAt(col)));
        }

        private void EnsureEmptyRow()
        {
            // Returns when the option is off or when the empty row already stands last. Otherwise
            // the existing empty row is moved to the end, or a new one is created and appended.
            if (!m_AddEmptyRow || (m_Rows.Count != 0 && m_Rows[m_Rows.Count - 1] == m_EmptyRow && m_EmptyRow != null))
            {
                return;
            }
            if (m_EmptyRow != null)
            {
                m_Rows.Remove(m_EmptyRow);
            }
            else
            {
                m_EmptyRow = new Row();
            }
            m_Rows.Add(m_EmptyRow);
        }

        /// <summary>
        /// Nothing is range-checked and the view does not scroll; it only repaints.
        /// </summary>
        private void SelectCell(Row row, int col)
        {
            m_SelectedRow = row;
            m_SelectedCol = col;
            Invalidate();
        }
        #endregion

        #region Editing
        /// <summary>
        /// Opens the edit box on a cell; EndEdit(true) stores its text and raises CellChanged.
        /// </summary>
        public void BeginEdit(Row row, int col)
        {
            // Any open edit is committed first. The row is then scrolled into view and the columns
            // laid out, so CellBounds gives the cell's current on-screen rectangle for the edit
            // box.
            EndEdit(true);
            ScrollIntoView(row);
            SelectCell(row, col);
            LayoutColumns();
            Rectangle bounds = CellBounds(row, col);
            m_Editing = true;
            m_EditCell = new ColRow(col, row);
            m_EditBox.Text = Cell.TextOf(row.ValueAt(col));
            m_EditBox.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            m_EditBox.Visible = true;
            m_EditBox.Focus();
            m_EditBox.SelectAll();
        }

        public void EndEdit(bool commit)
        {
            if (!m_Editing)
            {
                return;
            }
            // The flag is cleared before Focus(): the edit box losing focus raises LostFocus,
            // which re-enters EndEdit and must return at once.
            m_Editing = false;
            m_EditBox.Visible = false;
            Focus();
            Row row = m_EditCell.Row;
            string text = m_EditBox.Text;
            // Cancelling, or text that matches what the cell already shows, stores nothing and
            // raises no event.
            if (!commit || text == Cell.TextOf(row.ValueAt(m_EditCell.Col)))
            {
                return;
            }
            // Missing cells are padded with null cells. A one-cell row edited in column 3 gets
            // null cells at 1 and 2 and a new cell at 3, which then takes the text.
            while (row.Cells.Count <= m_EditCell.Col)
            {
                row.Cells.Add(new Cell(null));
            }
            Cell cell = row.Cells[m_EditCell.Col];
            if (cell.Value is ITextObject)
            {
                ((ITextObject)cell.Value).Text = text;
            }
            else
            {
                cell.Value = text;
            }
            // Typing non-empty text into the empty row turns it into a data row. Clearing
            // m_EmptyRow lets EnsureEmptyRow append a fresh empty row after it.
            if (row == m_EmptyRow && text.Length != 0)
            {
                m_EmptyRow = null;
                EnsureEmptyRow();
            }
            RowsChanged();
            if (CellChanged != null)
            {
                CellChanged(new List<ColRow> { m_EditCell });
            }
            // This is read after RowsChanged, so VisibleRows is rebuilt. next > 0 holds only when
            // the row was found, since IndexOf's -1 plus 1 is 0.
            int next = VisibleRows.IndexOf(row) + 1;
            if (SelectNextCellAfterEdit && next > 0 && next < VisibleRows.Count)
            {
                SelectCell(VisibleRows[next], m_EditCell.Col);
            }
        }

        private bool CanEdit { get { return CanRenameCell && !ReadOnly; } }

        private void EditBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (!m_Editing)
            {
                // Under Mono the hidden edit box keeps the focus after an edit; its keys are the grid's.
                OnKeyDown(e);
            }
            else if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                // The key is consumed so the text box does not act on Enter or Escape itself.
                e.SuppressKeyPress = true;
                EndEdit(e.KeyCode == Keys.Enter);
            }
        }
        #endregion

        #region Layout and drawing
        /// <summary>
        /// With a 13-pixel font and the default padding of 3, rows are 16 pixels high and a visible
        /// header is 20.
        /// </summary>
        private int RowHeight { get { return Font.Height + RowHeightPadding; } }
        private int HeaderHeight { get { return ColumnTitlePanelVisible ? RowHeight + 4 : 0; } }
        /// <summary>
        /// At least 1, so a control too short for one row still scrolls by whole rows. A client
        /// height of 200 with a 20-pixel header and 16-pixel rows gives 180 / 16 = 11.
        /// </summary>
        private int PageRows { get { return Math.Max(1, (ClientSize.Height - HeaderHeight) / RowHeight); } }

        private void UpdateScrollBar()
        {
            int count = VisibleRows.Count;
            m_ScrollVisible = count > PageRows;
            m_VScroll.Visible = m_ScrollVisible;
            // With Maximum at count - 1 and LargeChange at PageRows, the bar's highest reachable
            // value is count - PageRows, the same bound SetTopIndex uses: 30 rows and 11 per page
            // give Maximum 29 and a top of at most 19.
            m_VScroll.Maximum = Math.Max(0, count - 1);
            m_VScroll.LargeChange = PageRows;
            SetTopIndex(m_TopIndex);
        }

        private void SetTopIndex(int index)
        {
            // The index is clamped to 0 through count - PageRows. With fewer rows than a page that
            // bound is negative, and the outer Max makes it 0.
            m_TopIndex = Math.Max(0, Math.Min(index, VisibleRows.Count - PageRows));
            m_VScroll.Value = m_TopIndex;
            Invalidate();
        }

        private void LayoutColumns()
        {
            // Available width excludes the scroll bar while it shows.
            int width = ClientSize.Width - (m_ScrollVisible ? m_VScroll.Width : 0);
            int fixed_width = m_Columns.Where(c => c.WidthMode == Column.EWidthMode.eFixed).Sum(c => c.Width);
            int proportion_count = m_Columns.Count(c => c.WidthMode == Column.EWidthMode.eProportion);
            int x = 0;
            foreach (Column column in m_Columns)
            {
                column.m_Left = x;
                // Fixed columns take their Width. Proportion columns ignore Width and split what
                // is left equally, rounded down and never below 0. The division runs only for
                // proportion columns, so it is never reached when there are none. Width 500 with
                // fixed columns of 100 and 150 gives two proportion columns 125 each.
                column.m_DrawWidth = column.WidthMode == Column.EWidthMode.eFixed ? column.Width : Math.Max(0, (width - fixed_width) / proportion_count);
                x += column.m_DrawWidth;
            }
        }

        private int TextIndent(Row row)
        {
            // A depth-1 row in a grid that shows glyphs is indented 16 + 16 = 32 pixels.
            return row.Depth * m_Indent + (m_HasChildRows ? m_Indent : 0);
        }

        private Rectangle CellBounds(Row row, int col)
        {
            // y comes from the row's visible index relative to the top row, so rows above the top
            // get negative y. Only column 0 is indented, and the indent is taken out of its width.
            int y = HeaderHeight + (VisibleRows.IndexOf(row) - m_TopIndex) * RowHeight;
            int indent = col == 0 ? TextIndent(row) : 0;
            return new Rectangle(m_Columns[col].m_Left + indent, y, m_Columns[col].m_DrawWidth - indent, RowHeight);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // PageRows depends on the height, so the scroll range and top index must be redone.
            UpdateScrollBar();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // RowsChanged only drops the cache, so the scroll bar is brought up to date before
            // drawing.
            if (m_VisibleRows == null)
            {
                UpdateScrollBar();
            }
            LayoutColumns();
            Graphics g = e.Graphics;
            List<Row> rows = VisibleRows;
            int row_height = RowHeight;
            int right = ClientSize.Width - (m_ScrollVisible ? m_VScroll.Width : 0);
            TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
            using (Pen line_pen = new Pen(Color.FromArgb(225, 225, 225)))
            {
                int i = m_TopIndex;
                // Drawing stops at the bottom edge, or after the last row unless PadEmptyRows
                // keeps drawing blank striped rows to the bottom.
                for (int y = HeaderHeight; y < ClientSize.Height && (i < rows.Count || PadEmptyRows); y += row_height, ++i)
                {
                    Row row = i < rows.Count ? rows[i] : null;
                    Color back = SystemColors.Window;
                    // The selection colour wins over striping. Stripes follow the absolute visible
                    // index, so they stay with their rows while scrolling.
                    if (row != null && row == m_SelectedRow && HighlightSelectedRow)
                    {
                        back = SelectedRowColour;
                    }
                    else if (AlternateRowColours && i % 2 == 1)
                    {
                        back = Color.FromArgb(242, 242, 248);
                    }
                    using (Brush brush = new SolidBrush(back))
                    {
                        g.FillRectangle(brush, 0, y, right, row_height);
                    }
                    g.DrawLine(line_pen, 0, y + row_height - 1, right, y + row_height - 1);
                    if (row == null)
                    {
                        continue;
                    }
                    if (row.Rows.Count != 0)
                    {
                        // The 8-pixel glyph sits 3 pixels into the row's own indent in column 0
                        // and is centred vertically.
                        DrawGlyph(g, m_Columns.Count != 0 ? m_Columns[0].m_Left + row.Depth * m_Indent + 3 : 0, y + row_height / 2 - 4, row.Expanded);
                    }
                    for (int col = 0; col < m_Columns.Count; ++col)
                    {
                        Rectangle bounds = CellBounds(row, col);
                        if (ShowSelectBox && row == m_SelectedRow && col == m_SelectedCol)
                        {
                            using (Brush brush = new SolidBrush(SelectedCellColour))
                            {
                                g.FillRectangle(brush, bounds);
                            }
                        }
                        bounds.X += HorizontalTextOffset;
                        bounds.Width -= HorizontalTextOffset;
                        TextRenderer.DrawText(g, Cell.TextOf(row.ValueAt(col)), Font, bounds, ForeColor, flags);
                    }
                }
            }
            if (ColumnTitlePanelVisible)
            {
                DrawHeader(g, right, flags);
            }
            base.OnPaint(e);
        }

        /// <summary>
        /// Each title leaves 12 pixels on the right for the sort arrow. The descending arrow points
        /// down and the ascending one points up.
        /// </summary>
        private void DrawHeader(Graphics g, int right, TextFormatFlags flags)
        {
            g.FillRectangle(SystemBrushes.Control, 0, 0, right, HeaderHeight);
            g.DrawLine(SystemPens.ControlDark, 0, HeaderHeight - 1, right, HeaderHeight - 1);
            for (int col = 0; col < m_Columns.Count; ++col)
            {
                Column column = m_Columns[col];
                Rectangle bounds = new Rectangle(column.m_Left + HorizontalTextOffset, 0, column.m_DrawWidth - HorizontalTextOffset - 12, HeaderHeight);
                TextRenderer.DrawText(g, column.Title, Font, bounds, ForeColor, flags);
                g.DrawLine(SystemPens.ControlDark, column.m_Left + column.m_DrawWidth - 1, 2, column.m_Left + column.m_DrawWidth - 1, HeaderHeight - 3);
                if (col == m_SortColumn)
                {
                    int x = column.m_Left + column.m_DrawWidth - 12;
                    int y = HeaderHeight / 2;
                    Point[] arrow = m_SortDescending
                        ? new[] { new Point(x, y - 2), new Point(x + 7, y - 2), new Point(x + 3, y + 2) }
                        : new[] { new Point(x, y + 2), new Point(x + 7, y + 2), new Point(x + 3, y - 2) };
                    g.FillPolygon(SystemBrushes.ControlDarkDark, arrow);
                }
            }
        }

        /// <summary>
        /// The minus stroke is always drawn; a collapsed row adds the vertical stroke to make a
        /// plus.
        /// </summary>
        private static void DrawGlyph(Graphics g, int x, int y, bool expanded)
        {
            g.FillRectangle(SystemBrushes.Window, x, y, 8, 8);
            g.DrawRectangle(SystemPens.ControlDark, x, y, 8, 8);
            g.DrawLine(SystemPens.ControlText, x + 2, y + 4, x + 6, y + 4);
            if (!expanded)
            {
                g.DrawLine(SystemPens.ControlText, x + 4, y + 2, x + 4, y + 6);
            }
        }
        #endregion

        #region Mouse and keys
        private int HitColumn(int x)
        {
            // Gives -1 outside every column. It relies on the positions from the last
            // LayoutColumns.
            return m_Columns.FindIndex(c => x >= c.m_Left && x < c.m_Left + c.m_DrawWidth);
        }

        private Row HitRow(int y)
        {
            // With a 20-pixel header, 16-pixel rows and top index 5, y = 52 hits visible index 5 +
            // 32 / 16 = 7. The header and space below the last row give null.
            int index = y < HeaderHeight ? -1 : m_TopIndex + (y - HeaderHeight) / RowHeight;
            return index >= 0 && index < VisibleRows.Count ? VisibleRows[index] : null;
        }

        private bool IsOnGlyph(Row row, int x)
        {
            // The whole indent before column 0's text counts as the glyph, not just its 8-pixel
            // box.
            return row.Rows.Count != 0 && m_Columns.Count != 0 && x >= m_Columns[0].m_Left && x < CellBounds(row, 0).X;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            // Layout is redone so hit tests match the current width.
            LayoutColumns();
            int col = HitColumn(e.X);
            if (e.Y < HeaderHeight)
            {
                if (e.Button == MouseButtons.Left && CanSortByColumn && col >= 0)
                {
                    // A newly clicked column sorts descending first. Clicking the same column
                    // again flips the direction: descending to ascending, then ascending to
                    // descending.
                    Sort(col, col != m_SortColumn || !m_SortDescending);
                }
                return;
            }
            Row row = HitRow(e.Y);
            if (row == null)
            {
                return;
            }
            if (e.Button == MouseButtons.Left && IsOnGlyph(row, e.X))
            {
                row.Expanded = !row.Expanded;
                UpdateScrollBar();
            }
            // A press right of every column selects column 0.
            SelectCell(row, Math.Max(col, 0));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            Row row = HitRow(e.Y);
            if (row == null || IsOnGlyph(row, e.X))
            {
                return;
            }
            // When editing is allowed, a double click on a cell edits it instead of toggling the
            // row.
            if (CanEdit && HitColumn(e.X) >= 0)
            {
                BeginEdit(row, HitColumn(e.X));
            }
            else if (row.Rows.Count != 0)
            {
                row.Expanded = !row.Expanded;
                UpdateScrollBar();
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Each wheel notch of 120 scrolls 3 rows.
            SetTopIndex(m_TopIndex - e.Delta / 40);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The empty row cannot be deleted, and deletion needs both CanAddRemoveRows and a
            // writable grid.
            if (e.KeyCode == Keys.Delete && CanAddRemoveRows && !ReadOnly && m_SelectedRow != null && m_SelectedRow != m_EmptyRow)
            {
                RemoveRow(m_SelectedRow);
            }
        }
        #endregion
    }
}
