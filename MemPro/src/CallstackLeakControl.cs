/*
 * The header line is kept up to date from the figures of the CallstackGraph passed in. The graph
 * panel paints a stepped area of memory over time from that graph's allocations. Expanding and
 * collapsing only flip a flag, rewrite the header and raise an event, so the parent resizes the
 * control by reading DesiredHeight. The context menu's Expand All and Collapse All only raise
 * events, which leaves the parent to apply them to every leak control.
 */
using MemProCLR;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
    /// <summary>
    /// One leak graph of the leak view: a header line with the callstack's allocating function and
    /// its figures (a click expands or collapses it), and when expanded the callstack beside a graph
    /// of its outstanding memory from the start of the session to the snapshot.
    /// </summary>
    class CallstackLeakControl : UserControl
    {
        public delegate void ExpandHandler();
        public event ExpandHandler Expanded;
        public event ExpandHandler Collapsed;
        public event ExpandHandler ExpandAll;
        public event ExpandHandler CollapseAll;

        /// <summary>
        /// Collapsed height; the header fills it exactly.
        /// </summary>
        private const int m_HeaderHeight = 24;
        private const int m_ExpandedHeight = 200;
        private CallstackGraph m_Graph;
        /// <summary>
        /// The right edge of the time axis; allocation times are scaled over 0 to this value.
        /// </summary>
        private long m_SnapshotTime;
        private bool m_Expanded;
        private string m_Function;
        private Label m_Header = new Label();
        private TextBox m_Callstack = new TextBox();
        private Panel m_GraphPanel = new Panel();

        public CallstackLeakControl(int callstack_id, CallstackGraph graph, long snapshot_time)
        {
            m_Graph = graph;
            m_SnapshotTime = snapshot_time;
            string[] symbols = MemProCLR.MemPro.GetCallstack(callstack_id).Symbols;
            // An empty callstack leaves the header with no function name.
            m_Function = symbols.Length != 0 ? symbols[0] : "";

            m_Header.Dock = DockStyle.Top;
            m_Header.Height = m_HeaderHeight;
            m_Header.TextAlign = ContentAlignment.MiddleLeft;
            m_Header.BackColor = Color.FromArgb(235, 235, 235);
            m_Header.BorderStyle = BorderStyle.FixedSingle;
            // A click on the header toggles the control between expanded and collapsed.
            m_Header.Click += (sender, e) => { if (m_Expanded) Collapse(); else Expand(); };

            m_Callstack.Multiline = true;
            m_Callstack.ReadOnly = true;
            m_Callstack.WordWrap = false;
            m_Callstack.ScrollBars = ScrollBars.Both;
            m_Callstack.Dock = DockStyle.Left;
            m_Callstack.Width = 450;
            m_Callstack.Lines = symbols;

            m_GraphPanel.Dock = DockStyle.Fill;
            m_GraphPanel.Paint += DrawGraph;
            // Repaints on resize, because every point of the graph is scaled to the panel's
            // current size.
            m_GraphPanel.Resize += (sender, e) => m_GraphPanel.Invalidate();

            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add("Expand All", null, (sender, e) => { if (ExpandAll != null) ExpandAll(); });
            ContextMenuStrip.Items.Add("Collapse All", null, (sender, e) => { if (CollapseAll != null) CollapseAll(); });
            // The header covers the top of the control, so it shares the menu; otherwise a
            // right-click there would show nothing.
            m_Header.ContextMenuStrip = ContextMenuStrip;

            // WinForms docks the last-added control first, so the header takes the top, the
            // callstack takes the left of what remains, and the graph panel fills the rest.
            Controls.Add(m_GraphPanel);
            Controls.Add(m_Callstack);
            Controls.Add(m_Header);
            Height = DesiredHeight;
            UpdateHeader();
        }

        /// <summary>
        /// Expand and Collapse do not resize the control themselves, so a new height takes effect
        /// only where a handler of Expanded or Collapsed applies this value.
        /// </summary>
        public int DesiredHeight { get { return m_Expanded ? m_ExpandedHeight : m_HeaderHeight; } }

        public void Expand()
        {
            m_Expanded = true;
            UpdateHeader();
            if (Expanded != null)
                Expanded();
        }

        public void Collapse()
        {
            m_Expanded = false;
            UpdateHeader();
            if (Collapsed != null)
                Collapsed();
        }

        /// <summary>
        /// Both the header and the graph label format memory through MemoryValue, so both are
        /// redrawn.
        /// </summary>
        public void OnUnitsChanged()
        {
            UpdateHeader();
            m_GraphPanel.Invalidate();
        }

        private void UpdateHeader()
        {
            // A confidence of 0.873 becomes 87.3 and rounds to "87%".
            m_Header.Text = (m_Expanded ? "[-] " : "[+] ") + m_Function
                + "     Suspect score: " + (int)Math.Round(100 * m_Graph.m_SuspectLeakConfidence) + "%"
                + "     Outstanding: " + m_Graph.m_OutstandingAllocCount + " allocations, " + new MemoryValue(m_Graph.m_OutstandingMemory, true).Text
                + "     Unreferenced: " + m_Graph.m_UnreferencedAllocCount + " allocations, " + new MemoryValue(m_Graph.m_UnreferencedAllocSize, true).Text;
        }

        private void DrawGraph(object sender, PaintEventArgs e)
        {
            Rectangle r = m_GraphPanel.ClientRectangle;
            r.Inflate(-4, -4);
            e.Graphics.Clear(Colours.CallstackGraphColour);
            long total = 0;
            foreach (CallstackGraphAlloc alloc in m_Graph.Allocs)
                total += (long)alloc.m_Size;
            // A zero total, a non-positive time span or an empty panel would give a division by
            // zero or no room to draw, so the panel is left with only the background colour.
            if (total == 0 || m_SnapshotTime <= 0 || r.Width <= 0 || r.Height <= 0)
                return;

            // Outstanding memory steps up at each allocation that is still live at the snapshot.
            List<CallstackGraphAlloc> allocs = new List<CallstackGraphAlloc>(m_Graph.Allocs);
            // Sorting by time makes the steps run left to right, so the outline never doubles
            // back.
            allocs.Sort((a, b) => a.m_Time.CompareTo(b.m_Time));
            // Memory maps linearly onto the height: with a total of 1000 bytes and a height of 100
            // pixels, 250 bytes outstanding lies 25 pixels above the bottom.
            Func<long, float> y = memory => r.Bottom - (float)memory * r.Height / total;
            List<PointF> points = new List<PointF>();
            // The outline starts at the bottom-left corner, so the filled polygon sits on the
            // axis.
            points.Add(new PointF(r.Left, r.Bottom));
            long outstanding = 0;
            foreach (CallstackGraphAlloc alloc in allocs)
            {
                // Times outside 0 to the snapshot time are pinned to the edges; an allocation at
                // 500 with a snapshot time of 2000 and a width of 400 lands 100 pixels from the
                // left.
                float x = r.Left + (float)Math.Max(0, Math.Min(alloc.m_Time, m_SnapshotTime)) * r.Width / m_SnapshotTime;
                // Two points at the same x draw a vertical rise by the allocation's size.
                points.Add(new PointF(x, y(outstanding)));
                outstanding += (long)alloc.m_Size;
                points.Add(new PointF(x, y(outstanding)));
            }
            // The total is the sum of every allocation, so the last step reaches the top; the
            // outline then runs to the right edge and back down to close the polygon.
            points.Add(new PointF(r.Right, y(outstanding)));
            points.Add(new PointF(r.Right, r.Bottom));
            e.Graphics.FillPolygon(Colours.GetBrush(Colours.GetGraphFillColour(Colours.Allocated)), points.ToArray());
            e.Graphics.DrawLines(Colours.GetPen(Colours.CallstackGraphLineColour), points.ToArray());
            // Labels the top of the scale with the total.
            e.Graphics.DrawString(new MemoryValue(total, true).Text, Font, Colours.GetBrush(Colours.GraphAxisFontColour), r.Left, r.Top);
        }
    }
}
