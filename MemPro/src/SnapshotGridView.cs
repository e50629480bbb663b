using MemProCLR;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
    /// <summary>
    /// What the call tree, functions, butterfly and types views share: a title carrying the snapshot
    /// context menu, and a grid of allocation counts and memory whose function rows (Tag = function
    /// name) open their butterfly view on a double click and offer a callstack filter.
    /// </summary>
    class SnapshotGridView : UserControl, ISnapshotView, IMemoryView
    {
        protected Snapshot m_Snapshot;
        protected BRIVOBEX.HDataGrid m_Grid = new BRIVOBEX.HDataGrid();
        protected Label m_Title = new Label();
        // Rows by parent collection and name, so each aggregation step finds its row at once.
        private Dictionary<Tuple<BRIVOBEX.RowCollection, string>, BRIVOBEX.Row> m_RowIndex = new Dictionary<Tuple<BRIVOBEX.RowCollection, string>, BRIVOBEX.Row>();

        public SnapshotGridView(Snapshot snapshot, string title, params string[] columns)
        {
            m_Snapshot = snapshot;
            Text = snapshot.Name + " " + title;

            m_Title.Text = Text;
            m_Title.Dock = DockStyle.Top;
            m_Title.Height = 30;
            m_Title.Font = new Font("Microsoft Sans Serif", 14.25F);
            m_Title.ContextMenuStrip = MainForm.Inst.SnapshotContextMenuStrip;

            m_Grid.Dock = DockStyle.Fill;
            m_Grid.Add(new BRIVOBEX.Column(columns[0], 100, BRIVOBEX.Column.EWidthMode.eProportion));
            for (int i = 1; i < columns.Length; ++i)
                m_Grid.Add(new BRIVOBEX.Column(columns[i], 120));
            // A double click on a row with child rows expands it instead.
            m_Grid.DoubleClick += (sender, e) => { if (m_Grid.SelectedRow != null && m_Grid.SelectedRow.Rows.Count == 0) OpenButterflyView(); };

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Butterfly View", null, (sender, e) => OpenButterflyView());
            menu.Items.Add("Add Callstack Filter", null, (sender, e) => MainForm.Inst.AddCallstackFilter(SelectedFunction));
            menu.Opening += (sender, e) => e.Cancel = SelectedFunction == null;
            m_Grid.ContextMenuStrip = menu;

            Controls.Add(m_Grid);
            Controls.Add(m_Title);
        }

        public Snapshot Snapshot { get { return m_Snapshot; } }

        private string SelectedFunction
        {
            get { return m_Grid.SelectedRow != null ? m_Grid.SelectedRow.Tag as string : null; }
        }

        protected virtual void OpenButterflyView()
        {
            if (SelectedFunction != null)
                MainForm.Inst.OpenButterflyView(m_Snapshot, SelectedFunction);
        }

        public void OnUnitsChanged()
        {
            // MemoryValue makes its text in the current units each time the grid draws it.
            m_Grid.Invalidate();
        }

        /// <summary>
        /// The row called name under rows (created with zero figures), with count and size added to
        /// the figures in columns col and col + 1.
        /// </summary>
        protected BRIVOBEX.Row AddTo(BRIVOBEX.RowCollection rows, string name, string function, int col, long count, long size)
        {
            BRIVOBEX.Row row;
            Tuple<BRIVOBEX.RowCollection, string> key = Tuple.Create(rows, name);
            if (!m_RowIndex.TryGetValue(key, out row))
            {
                row = new BRIVOBEX.Row(name);
                for (int i = 1; i < m_Grid.Columns.Count; i += 2)
                {
                    row.Cells.Add(new BRIVOBEX.Cell(0L));
                    row.Cells.Add(new BRIVOBEX.Cell(new MemoryValue(0, true)));
                }
                row.Tag = function;
                rows.Add(row);
                m_RowIndex[key] = row;
            }
            row.Cells[col].Value = (long)row.Cells[col].Value + count;
            ((MemoryValue)row.Cells[col + 1].Value).Value += size;
            return row;
        }

        /// <summary>
        /// Shows the rows, the most memory first.
        /// </summary>
        protected void SortByMemory(int col)
        {
            m_RowIndex.Clear();
            m_Grid.Sort(col, true);
        }

        protected static long Bytes(List<Alloc> allocs)
        {
            long size = 0;
            foreach (Alloc alloc in allocs)
                size += (long)alloc.Size;
            return size;
        }

        /// <summary>
        /// "Function (file:line)" gives "Function"; an unresolved address stays as it is.
        /// </summary>
        public static string FunctionName(string symbol)
        {
            int index = symbol.LastIndexOf(" (");
            return index > 0 && symbol.EndsWith(")") ? symbol.Substring(0, index) : symbol;
        }
    }
}
