using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The live memory figures of the connected program, read from the engine by UpdateStats and
	/// drawn in the current units.
	/// </summary>
	class GeneralStats : Control
	{
		private long m_Allocated;
		private long m_Reserved;
		private long m_Committed;

		public GeneralStats()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		public void UpdateStats()
		{
			m_Allocated = (long)MemProCLR.MemPro.AllocatedBytes;
			m_Reserved = (long)MemProCLR.MemPro.ReservedBytes;
			m_Committed = (long)MemProCLR.MemPro.CommittedBytes;
			Refresh();
		}

		public string[] Lines
		{
			get
			{
				string units = " " + (MainForm.Inst != null ? MainForm.Inst.Units : Units.Bytes);
				return new string[]
				{
					"Allocated: " + Utils.GetMemString(m_Allocated) + units,
					"Reserved: " + Utils.GetMemString(m_Reserved) + units,
					"Committed: " + Utils.GetMemString(m_Committed) + units,
				};
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			InfoPainter.Paint(e.Graphics, this, "General Stats", Lines);
			base.OnPaint(e);
		}
	}

	/// <summary>
	/// Draws a side panel box: a title and lines of text.
	/// </summary>
	static class InfoPainter
	{
		public static void Paint(Graphics graphics, Control control, string title, string[] lines)
		{
			graphics.Clear(control.BackColor);
			using (Font bold = new Font(control.Font, FontStyle.Bold))
			{
				graphics.DrawString(title, bold, Brushes.White, 6, 6);
			}
			int y = 28;
			foreach (string line in lines)
			{
				graphics.DrawString(line, control.Font, Brushes.Black, 8, y);
				y += control.Font.Height + 4;
			}
			graphics.DrawRectangle(SystemPens.ControlDarkDark, 0, 0, control.Width - 1, control.Height - 1);
		}
	}
}
