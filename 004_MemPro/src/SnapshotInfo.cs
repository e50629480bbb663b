using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The selected snapshot's name and figures, drawn in the current units.
	/// </summary>
	class SnapshotInfo : Control
	{
		private MemProCLR.Snapshot m_Snapshot;

		public SnapshotInfo()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		public void Update(MemProCLR.Snapshot snapshot)
		{
			m_Snapshot = snapshot;
			Refresh();
		}

		public string[] Lines
		{
			get
			{
				if (m_Snapshot == null)
				{
					return new string[] { "No snapshot selected" };
				}
				return new string[]
				{
					"Name: " + m_Snapshot.Name,
					"Time: " + (m_Snapshot.Time / (double)MemProCLR.MemPro.TicksPerSecond).ToString("0.0") + " s",
					"Memory capture: " + (m_Snapshot.ContainsMemorySnapshot ? "yes" : "no"),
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
