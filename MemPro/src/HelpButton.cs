/*
 * A round "?" control drawn in its ForeColor over a transparent background. Clicking it passes
 * HelpPage to MainForm.ShowHelp.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// A small "?" that opens the help at HelpPage (the contents when empty).
	/// </summary>
	class HelpButton : Control
	{
		public HelpButton()
		{
			// SupportsTransparentBackColor has to be set before BackColor becomes Transparent on
			// the next line, because WinForms throws if a control without that style is given a
			// transparent back colour.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			Cursor = Cursors.Hand;
		}

		public string HelpPage { get; set; } = "";

		protected override void OnPaint(PaintEventArgs e)
		{
			// Width - 1 and Height - 1 keep the circle's right and bottom edges inside the
			// control, while the "?" is centred in the full rectangle.
			e.Graphics.DrawEllipse(Colours.GetPen(ForeColor), 0, 0, Width - 1, Height - 1);
			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				e.Graphics.DrawString("?", Font, Colours.GetBrush(ForeColor), new RectangleF(0, 0, Width, Height), format);
			}
			base.OnPaint(e);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			MainForm.ShowHelp(HelpPage);
		}
	}
}
