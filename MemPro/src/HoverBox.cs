using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// A box of text shown over the main window at a point on screen, such as a button's
	/// description. It is a child of the main window, so it never takes the focus.
	/// </summary>
	class HoverBox : Label
	{
		public HoverBox()
		{
			AutoSize = true;
			BackColor = Color.FromArgb(255, 255, 225);
			BorderStyle = BorderStyle.FixedSingle;
			Padding = new Padding(3);
			Visible = false;
		}

		public void Show(string text, Point screen_location)
		{
			Form owner = MainForm.Inst;
			if (Parent == null)
			{
				owner.Controls.Add(this);
			}
			Text = text;
			Point location = owner.PointToClient(screen_location);
			// Kept inside the window.
			location.X = System.Math.Max(0, System.Math.Min(location.X, owner.ClientSize.Width - PreferredWidth));
			Location = location;
			BringToFront();
			Visible = true;
		}

		public void CopyToClipboard()
		{
			if (!string.IsNullOrEmpty(Text))
			{
				Clipboard.SetText(Text);
			}
		}
	}
}
