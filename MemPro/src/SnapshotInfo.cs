/*
 * Copies a snapshot's name, time, capture flag and allocation totals into fields on Update and
 * paints them as titled lines through InfoPainter. Before the first Update, it reads "No snapshot
 * selected".
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The selected snapshot's name and figures, drawn in the current units. They are read once,
	/// so the box keeps them when the session is closed.
	/// </summary>
	class SnapshotInfo : Control
	{
		private string m_Name;
		private double m_Seconds;
		private bool m_ContainsMemorySnapshot;
		private long m_AllocCount;
		private long m_AllocatedBytes;

		public SnapshotInfo()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		/// <summary>
		/// Totals come from every callstack's list: a list of 3 allocations of 16 bytes and a list
		/// of 1 of 100 bytes give 4 allocations and 148 bytes. Refresh repaints at once.
		/// </summary>
		public void Update(MemProCLR.Snapshot snapshot)
		{
			m_Name = snapshot.Name;
			m_Seconds = MemoryGraph.SessionSeconds(snapshot.Time);
			m_ContainsMemorySnapshot = snapshot.ContainsMemorySnapshot;
			m_AllocCount = 0;
			m_AllocatedBytes = 0;
			foreach (List<MemProCLR.Alloc> allocs in snapshot.AllocsByCallstack.Values)
			{
				m_AllocCount += allocs.Count;
				foreach (MemProCLR.Alloc alloc in allocs)
				{
					m_AllocatedBytes += (long)alloc.Size;
				}
			}
			Refresh();
		}

		public string[] Lines
		{
			get
			{
				if (m_Name == null)
				{
					return new string[] { "No snapshot selected" };
				}
				// The byte total is formatted at each paint, so a change of units needs only a
				// repaint.
				return new string[]
				{
					"Name: " + m_Name,
					"Time: " + m_Seconds.ToString("0.0") + " s",
					"Allocations: " + m_AllocCount.ToString("N0"),
					"Allocated: " + Utils.GetMemString(m_AllocatedBytes) + " " + MainForm.Inst.Units,
					"Memory capture: " + (m_ContainsMemorySnapshot ? "yes" : "no"),
				};
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			InfoPainter.Paint(e.Graphics, this, "Snapshot", Lines);
			base.OnPaint(e);
		}
	}
}
