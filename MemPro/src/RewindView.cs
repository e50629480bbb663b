/*
 * Replays the session's recorded allocations and frees inside an address range so the live set can
 * be seen at any point in the recording. SetRange parses the hex bounds, narrows the engine's
 * history and loads its events. The track bar and the < and > buttons pick a step, and ShowStep
 * rebuilds the grid and then the info line.
 */
using MemProCLR;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace MemPro
{
    /// <summary>
    /// The session's allocations and frees in an address range, stepped through in recorded order: the
    /// grid shows the allocations live in the range after the chosen number of events.
    /// </summary>
    class RewindView : UserControl, IMemoryView
    {
        /// <summary>
        /// Kept for the view's lifetime and disposed in Dispose; its Allocs and Events are read
        /// after the range is set.
        /// </summary>
        private History m_History = MemProCLR.MemPro.GetHistory(0, ulong.MaxValue);
        // Each event is an allocation, or a free (true) of the allocation at that address.
        private List<KeyValuePair<Alloc, bool>> m_Events = new List<KeyValuePair<Alloc, bool>>();
        private TextBox m_MinAddr = new TextBox();
        private TextBox m_MaxAddr = new TextBox();
        private TrackBar m_TrackBar = new TrackBar();
        private Label m_Info = new Label();
        private BRIVOBEX.HDataGrid m_Grid = new BRIVOBEX.HDataGrid();
        private long m_LiveMemory;

        public RewindView()
        {
            Text = "History";
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Top;
            panel.Height = 30;
            panel.Controls.Add(new Label { Text = "Address range", AutoSize = true });
            panel.Controls.Add(m_MinAddr);
            panel.Controls.Add(m_MaxAddr);
            m_MinAddr.Width = m_MaxAddr.Width = 140;
            Button set_range = new Button { Text = "Set Range", AutoSize = true };
            set_range.Click += (sender, e) => SetRange(m_MinAddr.Text, m_MaxAddr.Text);
            panel.Controls.Add(set_range);
            Button back = new Button { Text = "<", Width = 30 };
            // Both buttons clamp to 0..Maximum because TrackBar.Value rejects values outside its
            // range; a changed value then reaches ShowStep through ValueChanged.
            back.Click += (sender, e) => m_TrackBar.Value = Math.Max(0, m_TrackBar.Value - 1);
            Button forward = new Button { Text = ">", Width = 30 };
            forward.Click += (sender, e) => m_TrackBar.Value = Math.Min(m_TrackBar.Maximum, m_TrackBar.Value + 1);
            panel.Controls.Add(back);
            panel.Controls.Add(forward);

            m_TrackBar.Dock = DockStyle.Top;
            m_TrackBar.TickStyle = TickStyle.None;
            m_TrackBar.ValueChanged += (sender, e) => ShowStep(m_TrackBar.Value);
            m_Info.Dock = DockStyle.Top;
            m_Info.Height = 24;

            m_Grid.Dock = DockStyle.Fill;
            m_Grid.Add(new BRIVOBEX.Column("Function", 100, BRIVOBEX.Column.EWidthMode.eProportion));
            m_Grid.Add(new BRIVOBEX.Column("Address", 140));
            m_Grid.Add(new BRIVOBEX.Column("Size", 120));
            m_Grid.Add(new BRIVOBEX.Column("Time (s)", 100));

            // Docking lays out the last-added control first, so from the top come the range panel,
            // the track bar and the info line, with the grid filling the rest.
            Controls.Add(m_Grid);
            Controls.Add(m_Info);
            Controls.Add(m_TrackBar);
            Controls.Add(panel);

            // The whole address space at first; the range boxes start at the addresses it used.
            MemProCLR.MemPro.SetHistoryRange(0, ulong.MaxValue);
            List<Alloc> allocs = m_History.Allocs;
            // Example: allocations at 0x1000 of 0x100 bytes and at 0x3000 of 0x20 bytes give the
            // range 0x00001000 to 0x00003020, the largest end address. With no allocations the
            // range is 0 to ulong.MaxValue.
            SetRange(Utils.ToHexString(allocs.Count != 0 ? allocs.Min(alloc => alloc.Addr) : 0),
                Utils.ToHexString(allocs.Count != 0 ? allocs.Max(alloc => alloc.Addr + alloc.Size) : ulong.MaxValue));
        }

        /// <summary>
        /// Narrows the history to [min, max) (hex) and goes to the end of it.
        /// </summary>
        public void SetRange(string min, string max)
        {
            ulong min_addr, max_addr;
            // HexNumber does not accept a 0x prefix, so the prefix is removed first; on a parse
            // failure the old range, events and step stay as they were.
            if (!ulong.TryParse(min.Replace("0x", ""), NumberStyles.HexNumber, null, out min_addr) || !ulong.TryParse(max.Replace("0x", ""), NumberStyles.HexNumber, null, out max_addr))
            {
                MessageBox.Show("Please enter the addresses in hex");
                return;
            }
            m_MinAddr.Text = Utils.ToHexString(min_addr);
            m_MaxAddr.Text = Utils.ToHexString(max_addr);
            MemProCLR.MemPro.SetHistoryRange(min_addr, max_addr);
            m_Events = m_History.Events;
            // Maximum is set before Value so the new value is inside the range; the last step
            // shows the state after every event.
            m_TrackBar.Maximum = m_Events.Count;
            m_TrackBar.Value = m_Events.Count;
            // Called directly as well, since ValueChanged does not fire when the value is
            // unchanged, as with a new range that has the same event count.
            ShowStep(m_Events.Count);
        }

        private void ShowStep(int step)
        {
            // Each step replays from the first event: a free removes the address and an allocation
            // sets it. So with alloc A, alloc B, free A, step 2 shows A and B and step 3 shows
            // only B. The sorted keys put the rows in ascending address order.
            SortedDictionary<ulong, Alloc> live = new SortedDictionary<ulong, Alloc>();
            for (int i = 0; i < step; ++i)
            {
                if (m_Events[i].Value)
                    live.Remove(m_Events[i].Key.Addr);
                else
                    live[m_Events[i].Key.Addr] = m_Events[i].Key;
            }
            m_Grid.Rows.Clear();
            m_LiveMemory = 0;
            foreach (Alloc alloc in live.Values)
            {
                string[] symbols = MemProCLR.MemPro.GetCallstack(alloc.StackID).Symbols;
                m_Grid.Rows.Add(new BRIVOBEX.Row(symbols.Length != 0 ? symbols[0] : "", Utils.ToHexString(alloc.Addr), new MemoryValue((long)alloc.Size, true), Seconds(alloc.Time)));
                m_LiveMemory += (long)alloc.Size;
            }
            m_Grid.RefreshDataGrid();
            UpdateInfo(step);
        }

        private void UpdateInfo(int step)
        {
            string text = "Event " + step + " of " + m_Events.Count;
            if (step != 0)
            {
                // Event k in the text is m_Events[k - 1], the last one applied; step 0 names no
                // event.
                KeyValuePair<Alloc, bool> e = m_Events[step - 1];
                text += ": " + (e.Value ? "free " : "alloc ") + Utils.ToHexString(e.Key.Addr) + " (" + e.Key.Size + " bytes) at " + Seconds(e.Key.Time) + " s";
            }
            m_Info.Text = text + "     Live: " + m_Grid.Rows.Count + " allocations, " + new MemoryValue(m_LiveMemory, true).Text;
        }

        private static string Seconds(long time)
        {
            // Ticks to seconds with three decimals: 2500 ticks at 1000 ticks per second give
            // 2.500.
            return (time / (double)MemProCLR.MemPro.TicksPerSecond).ToString("0.000");
        }

        public void OnUnitsChanged()
        {
            UpdateInfo(m_TrackBar.Value);
            m_Grid.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                m_History.Dispose();
            base.Dispose(disposing);
        }
    }
}
