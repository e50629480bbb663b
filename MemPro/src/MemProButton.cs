using System;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	delegate void PressedHandler();

	/// <summary>
	/// A toolbar button. A '|' in Title or Description breaks the line. The description shows in
	/// the main window's hover box while the mouse is over the button. A ProOnly button is marked
	/// "PRO"; pressing it still raises Pressed, and the handler checks the licence.
	/// </summary>
	class MemProButton : Control
	{
		private string m_Title = "";
		private bool m_ProOnly;
		private bool m_Hover;

		public event PressedHandler Pressed;

		public MemProButton()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
		}

		public string Title
		{
			get { return m_Title; }
			set { m_Title = value ?? ""; Invalidate(); }
		}

		public string Description { get; set; }

		public Color BorderColour { get; set; } = Color.Gray;

		public bool ProOnly
		{
			get { return m_ProOnly; }
			set { m_ProOnly = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = e.Graphics;
			graphics.Clear(Enabled && m_Hover ? Color.FromArgb(255, 230, 180) : BackColor);
			graphics.DrawRectangle(Colours.GetPen(BorderColour), 0, 0, Width - 1, Height - 1);
			Color text_colour = Enabled ? Color.Black : Color.Silver;
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				graphics.DrawString(m_Title.Replace('|', '\n'), Font, Colours.GetBrush(text_colour), new RectangleF(0, 0, Width, Height), format);
			}
			if (m_ProOnly)
			{
				using (Font font = new Font(Font.FontFamily, 5.5f))
				{
					graphics.DrawString("PRO", font, Colours.GetBrush(Color.DarkOrange), Width - 18, 0);
				}
			}
			base.OnPaint(e);
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			Invalidate();
			base.OnEnabledChanged(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			m_Hover = true;
			Invalidate();
			if (!string.IsNullOrEmpty(Description) && MainForm.Inst != null)
			{
				MainForm.Inst.HoverBox.Show(Description.Replace('|', '\n'), PointToScreen(new Point(0, Height + 2)));
			}
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			m_Hover = false;
			Invalidate();
			if (MainForm.Inst != null)
			{
				MainForm.Inst.HoverBox.Visible = false;
			}
			base.OnMouseLeave(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left && ClientRectangle.Contains(e.Location))
			{
				PerformPress();
			}
		}

		/// <summary>
		/// Presses the button as a click does; a disabled button does nothing.
		/// </summary>
		public void PerformPress()
		{
			if (Enabled && Pressed != null)
			{
				Pressed();
			}
		}
	}
}
