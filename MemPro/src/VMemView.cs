/*
 * Graphs and tabulates the per-heap statistics the engine recorded, read once into m_Stats when
 * the view is built. A click on the graph maps its x position to a sample, and SelectSample
 * rebuilds the grid for it. GetHeaps and Sum turn each sample into five kinds, in the order of
 * m_Kinds, for both the grid and the graph. DrawGraph recomputes every sample's used memory per
 * kind on each paint and marks the selected sample with a vertical line.
 */
using MemProCLR.MemProVMemStats;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
    /// <summary>
    /// The heap statistics the program reported over time: a graph of the used memory of each heap
    /// kind, and the figures of every heap at the sample picked on the graph (the last at first).
    /// </summary>
    class VMemView : UserControl, IMemoryView
    {
        /// <summary>
        /// Indexed by kind together with m_KindColours and the heap lists GetHeaps returns, so the
        /// three must keep the same order and length.
        /// </summary>
        private static readonly string[] m_Kinds = { "Internal", "Page", "FSA", "Coalesce", "Large" };
        private static readonly Color[] m_KindColours = { Color.White, Color.MediumPurple, Color.Yellow, Color.FromArgb(0, 255, 0), Color.Orange };
        private List<VMemStats> m_Stats = new List<VMemStats>();
        private int m_SelIndex;
        private Panel m_Graph = new Panel();
        private BRIVOBEX.HDataGrid m_Grid = new BRIVOBEX.HDataGrid();

        public VMemView()
        {
            Text = "VMem";
            for (int i = 0; i < MemProCLR.MemPro.VMemStatsCount; ++i)
                m_Stats.Add(MemProCLR.MemPro.GetVMemStats(i));
            // The last sample is selected first. With no samples this is -1, which leaves the grid
            // empty and the graph blank.
            m_SelIndex = m_Stats.Count - 1;

            m_Graph.Dock = DockStyle.Top;
            m_Graph.Height = 250;
            m_Graph.Paint += DrawGraph;
            m_Graph.Resize += (sender, e) => m_Graph.Invalidate();
            m_Graph.MouseDown += (sender, e) =>
            {
                if (m_Stats.Count != 0)
                    SelectSample(BRIVOBEXCoreCLR.Misc.Clamp((int)Math.Round((double)e.X * (m_Stats.Count - 1) / Math.Max(1, m_Graph.Width - 1)), 0, m_Stats.Count - 1));
            };

            m_Grid.Dock = DockStyle.Fill;
            m_Grid.Add(new BRIVOBEX.Column("Heap", 100, BRIVOBEX.Column.EWidthMode.eProportion));
            foreach (string title in new string[] { "Used", "Unused", "Overhead", "Reserved" })
                m_Grid.Add(new BRIVOBEX.Column(title, 120));

            Controls.Add(m_Grid);
            Controls.Add(m_Graph);
            SelectSample(m_SelIndex);
        }

        /// <summary>
        /// The heaps of one sample by kind, each heap with its name.
        /// </summary>
        private static List<KeyValuePair<string, Stats>>[] GetHeaps(VMemStats stats)
        {
            List<KeyValuePair<string, Stats>>[] heaps = new List<KeyValuePair<string, Stats>>[m_Kinds.Length];
            for (int i = 0; i < heaps.Length; ++i)
                heaps[i] = new List<KeyValuePair<string, Stats>>();
            // A missing heap array counts as having no heaps of that kind.
            foreach (BasicCoalesceHeapStats heap in stats.m_InternalHeaps ?? new BasicCoalesceHeapStats[0])
                heaps[0].Add(new KeyValuePair<string, Stats>("Internal", heap.m_Stats));
            foreach (PageHeapStats heap in stats.m_PageHeaps ?? new PageHeapStats[0])
                heaps[1].Add(new KeyValuePair<string, Stats>("Page", heap.m_Stats));
            // FSA heaps are named by their size and coalesce heaps by their size range, so their
            // child rows tell the heaps apart.
            foreach (FSAHeap heap in stats.m_FSAHeaps ?? new FSAHeap[0])
                heaps[2].Add(new KeyValuePair<string, Stats>("Size " + heap.m_Size, heap.m_Stats));
            foreach (CoalesceHeapStats heap in stats.m_CoalesceHeaps ?? new CoalesceHeapStats[0])
                heaps[3].Add(new KeyValuePair<string, Stats>("Sizes " + heap.m_MinSize + " - " + heap.m_MaxSize, heap.m_Stats));
            foreach (LargeHeapStats heap in stats.m_LargeHeaps ?? new LargeHeapStats[0])
                heaps[4].Add(new KeyValuePair<string, Stats>("Large", heap.m_Stats));
            return heaps;
        }

        private static Stats Sum(List<KeyValuePair<string, Stats>> heaps)
        {
            Stats total = new Stats();
            foreach (KeyValuePair<string, Stats> heap in heaps)
                total += heap.Value;
            return total;
        }

        private static BRIVOBEX.Row StatsRow(string name, Stats stats)
        {
            // Cells follow the grid's column order: Used, Unused, Overhead, Reserved.
            return new BRIVOBEX.Row(name, new MemoryValue((long)stats.m_Used, true), new MemoryValue((long)stats.m_Unused, true),
                new MemoryValue((long)stats.m_Overhead, true), new MemoryValue((long)stats.m_Reserved, true));
        }

        /// <summary>
        /// One row per heap kind with its heaps summed, the heaps themselves as child rows.
        /// </summary>
        private void SelectSample(int index)
        {
            m_SelIndex = index;
            m_Grid.Rows.Clear();
            if (index >= 0)
            {
                List<KeyValuePair<string, Stats>>[] heaps = GetHeaps(m_Stats[index]);
                for (int kind = 0; kind < m_Kinds.Length; ++kind)
                {
                    BRIVOBEX.Row row = StatsRow(m_Kinds[kind], Sum(heaps[kind]));
                    foreach (KeyValuePair<string, Stats> heap in heaps[kind])
                        row.Rows.Add(StatsRow(heap.Key, heap.Value));
                    m_Grid.Rows.Add(row);
                }
            }
            m_Grid.RefreshDataGrid();
            // The graph is redrawn so its marker line moves to the new sample.
            m_Graph.Invalidate();
        }

        private void DrawGraph(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Colours.GraphBackColour);
            if (m_Stats.Count == 0)
                return;
            long[,] used = new long[m_Stats.Count, m_Kinds.Length];
            // Starting at 1 keeps the scale from dividing by zero when every heap reports nothing
            // used.
            long max = 1;
            for (int i = 0; i < m_Stats.Count; ++i)
            {
                List<KeyValuePair<string, Stats>>[] heaps = GetHeaps(m_Stats[i]);
                for (int kind = 0; kind < m_Kinds.Length; ++kind)
                {
                    used[i, kind] = (long)Sum(heaps[kind]).m_Used;
                    max = Math.Max(max, used[i, kind]);
                }
            }
            // The top 20 pixels are left for the kind names and the scale and time labels.
            Rectangle r = new Rectangle(0, 20, m_Graph.Width - 1, m_Graph.Height - 21);
            Func<int, float> x = i => m_Stats.Count > 1 ? (float)i * r.Width / (m_Stats.Count - 1) : 0;
            for (int kind = 0; kind < m_Kinds.Length; ++kind)
            {
                List<PointF> points = new List<PointF>();
                for (int i = 0; i < m_Stats.Count; ++i)
                    points.Add(new PointF(x(i), r.Bottom - (float)used[i, kind] * r.Height / max));
                // With a single sample every point is at x = 0, so a second point at the right
                // edge makes a flat line; DrawLines needs at least two points.
                if (points.Count == 1)
                    points.Add(new PointF(r.Right, points[0].Y));
                g.DrawLines(Colours.GetPen(m_KindColours[kind]), points.ToArray());
                g.DrawString(m_Kinds[kind], Font, Colours.GetBrush(m_KindColours[kind]), 100 + 70 * kind, 2);
            }
            // Only reached when there are samples, so m_SelIndex is a valid index here.
            g.DrawLine(Colours.GetPen(Colours.GraphMeasureLine), x(m_SelIndex), r.Top, x(m_SelIndex), r.Bottom);
            g.DrawString(new MemoryValue(max, true).Text, Font, Colours.GetBrush(Colours.GraphAxisFontColour), 2, 2);
            string time = (m_Stats[m_SelIndex].m_Time / (double)MemProCLR.MemPro.TicksPerSecond).ToString("0.0") + " s";
            g.DrawString(time, Font, Colours.GetBrush(Colours.GraphAxisFontColour), r.Right - 60, 2);
        }

        public void OnUnitsChanged()
        {
            m_Grid.Invalidate();
            // The grid cells and the maximum label are both drawn in the current units.
            m_Graph.Invalidate();
        }
    }
}
