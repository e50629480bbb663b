using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The frame and title of a group of toolbar buttons. The buttons are its siblings, laid over
	/// it.
	/// </summary>
	class MemProToolBar : Control
	{
		private string m_Title = "";

		public MemProToolBar()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Color.FromArgb(235, 235, 235);
		}

		public string Title
		{
			get { return m_Title; }
			set { m_Title = value ?? ""; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			e.Graphics.DrawRectangle(Colours.GetPen(Color.FromArgb(160, 160, 160)), 0, 0, Width - 1, Height - 1);
			e.Graphics.DrawString(m_Title, Font, Colours.GetBrush(Color.DimGray), 4, 4);
			base.OnPaint(e);
		}
	}
}
