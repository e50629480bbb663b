/*
 * Shows one snapshot's memory pages. Three check boxes set flags in a PageFilter that the PageBar
 * receives through Initialise and reads when it repaints. Selecting a page on the bar calls
 * ShowPage, which fills the info label and the grid with that page's allocations. Double-clicking
 * a grid row opens the butterfly view for the function name stored in the row's Tag.
 */
using MemProCLR;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
    /// <summary>
    /// The snapshot's pages on a PageBar, coloured by Colours through the filter check boxes, and
    /// the allocations on the selected page with their callstacks.
    /// </summary>
    class MemoryView : UserControl, ISnapshotView
    {
        private Snapshot m_Snapshot;
        private List<Page> m_Pages;
        /// <summary>
        /// The same PageFilter instance goes to the PageBar, so the check boxes' lambdas change
        /// what the bar draws without passing anything else.
        /// </summary>
        private PageFilter m_PageFilter = new PageFilter();
        private PageBar m_PageBar = new PageBar();
        private Label m_PageInfo = new Label();
        private BRIVOBEX.HDataGrid m_Grid = new BRIVOBEX.HDataGrid();

        public MemoryView(Snapshot snapshot)
        {
            m_Snapshot = snapshot;
            m_Pages = snapshot.Pages;
            Text = snapshot.Name + " Pages";

            FlowLayoutPanel filters = new FlowLayoutPanel();
            filters.Dock = DockStyle.Top;
            filters.Height = 28;
            AddFilter(filters, "Committed", value => m_PageFilter.m_ShowCommitted = value);
            AddFilter(filters, "Allocated", value => m_PageFilter.m_ShowAllocated = value);
            AddFilter(filters, "Image", value => m_PageFilter.m_ShowImage = value);

            m_PageBar.Dock = DockStyle.Top;
            m_PageBar.Height = 80;
            m_PageBar.BackColor = Color.White;
            m_PageBar.Initialise(snapshot, m_Pages, m_PageFilter);
            m_PageBar.SelBarWidthInBytes = (ulong)MemProCLR.MemPro.SysPageSize;
            m_PageBar.PageSelected += ShowPage;

            m_PageInfo.Dock = DockStyle.Top;
            m_PageInfo.Height = 24;
            m_PageInfo.TextAlign = ContentAlignment.MiddleLeft;

            m_Grid.Dock = DockStyle.Fill;
            m_Grid.Add(new BRIVOBEX.Column("Callstack", 100, BRIVOBEX.Column.EWidthMode.eProportion));
            m_Grid.Add(new BRIVOBEX.Column("Address", 140));
            m_Grid.Add(new BRIVOBEX.Column("Size", 120));
            m_Grid.DoubleClick += (sender, e) =>
            {
                // Only rows whose Tag is a string open a view; an allocation with an empty
                // callstack gets a null Tag, so double-clicking it does nothing.
                if (m_Grid.SelectedRow != null && m_Grid.SelectedRow.Tag is string)
                    MainForm.Inst.OpenButterflyView(m_Snapshot, (string)m_Grid.SelectedRow.Tag);
            };

            // Docked controls are laid out starting from the last one added, so the filters sit at
            // the very top, then the page bar, then the info label, and the grid fills the rest.
            Controls.Add(m_Grid);
            Controls.Add(m_PageInfo);
            Controls.Add(m_PageBar);
            Controls.Add(filters);
            // Keeps ShowPage from indexing m_Pages[0] when the snapshot has no pages.
            if (m_Pages.Count != 0)
                ShowPage(0);
        }

        public Snapshot Snapshot { get { return m_Snapshot; } }

        private void AddFilter(Control parent, string text, Action<bool> set)
        {
            CheckBox check_box = new CheckBox();
            check_box.Text = text;
            check_box.Checked = true;
            check_box.AutoSize = true;
            check_box.CheckedChanged += (sender, e) =>
            {
                set(check_box.Checked);
                // Refresh repaints the bar at once so it reflects the flag just changed.
                m_PageBar.Refresh();
            };
            parent.Controls.Add(check_box);
        }

        /// <summary>
        /// One row per allocation on the page, its allocating function first and the rest of its
        /// callstack as child rows.
        /// </summary>
        private void ShowPage(int index)
        {
            Page page = m_Pages[index];
            m_PageInfo.Text = Utils.ToHexString(page.Addr) + "   " + page.State + "   " + page.Type
                + "   Used: " + page.Usage + " of " + MemProCLR.MemPro.SysPageSize + " bytes   Allocations: " + page.Allocs.Count;
            // Rows from the previously shown page are cleared first, or they would pile up as each
            // new page is selected.
            m_Grid.Rows.Clear();
            foreach (Alloc alloc in page.Allocs)
            {
                string[] symbols = MemProCLR.MemPro.GetCallstack(alloc.StackID).Symbols;
                string function = symbols.Length != 0 ? SnapshotGridView.FunctionName(symbols[0]) : null;
                // The first column shows the raw frame-0 symbol, while the Tag holds FunctionName
                // of it, so the view opened on double-click is keyed by function rather than by
                // the full symbol text.
                BRIVOBEX.Row row = new BRIVOBEX.Row(symbols.Length != 0 ? symbols[0] : "", Utils.ToHexString(alloc.Addr), new MemoryValue((long)alloc.Size, true));
                row.Tag = function;
                // Frames 1 and up become child rows, each tagged with its own function, so
                // double-clicking any frame also opens that function's view.
                for (int i = 1; i < symbols.Length; ++i)
                    row.Rows.Add(new BRIVOBEX.Row(symbols[i]) { Tag = SnapshotGridView.FunctionName(symbols[i]) });
                m_Grid.Rows.Add(row);
            }
            m_Grid.RefreshDataGrid();
        }
    }
}
