/*
 * Builds the whole dialog in code: three numbered step labels, a link that opens the registration
 * site, the code in a read-only box, an empty box for the return code, and OK and Cancel buttons.
 * The caller shows the form and then reads ReturnCode. Enter presses OK and Escape presses Cancel,
 * and each closes the form with its dialog result.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ElroTia.ElroTiaReg
{
	/// <summary>
	/// Registration for a machine the license server can't reach: the user takes the code to the
	/// registration web site and brings back the return code it gives.
	/// </summary>
	public class RegisterViaWebsiteForm : Form
	{
		/// <summary>
		/// Kept as a field, unlike the other controls, so ReturnCode can read what the user typed.
		/// </summary>
		private TextBox m_ReturnCodeTextBox = new TextBox();

		public RegisterViaWebsiteForm(string register_website, string code, Icon icon)
		{
			Text = "Register Via Website";
			if (icon != null)
				Icon = icon;
			ClientSize = new Size(460, 200);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;

			LinkLabel website_link = new LinkLabel { Text = register_website, Location = new Point(12, 30), AutoSize = true };
			// The link opens the same string that it shows as its text.
			website_link.LinkClicked += (sender, e) => System.Diagnostics.Process.Start(register_website);

			// Read-only, so the code can be selected and copied but not changed.
			TextBox code_text_box = new TextBox { Name = "m_CodeTextBox", Text = code, ReadOnly = true, Location = new Point(12, 75), Width = 436 };
			m_ReturnCodeTextBox.Name = "m_ReturnCodeTextBox";
			m_ReturnCodeTextBox.Location = new Point(12, 125);
			m_ReturnCodeTextBox.Width = 436;

			Button ok_button = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(292, 165) };
			Button cancel_button = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(373, 165) };
			AcceptButton = ok_button;
			CancelButton = cancel_button;

			Controls.AddRange(new Control[] {
				new Label { Text = "1. Go to the registration web site:", Location = new Point(12, 10), AutoSize = true },
				website_link,
				new Label { Text = "2. Enter this code there:", Location = new Point(12, 55), AutoSize = true },
				code_text_box,
				new Label { Text = "3. Enter the return code the web site gives you:", Location = new Point(12, 105), AutoSize = true },
				m_ReturnCodeTextBox,
				ok_button,
				cancel_button });
		}

		public string ReturnCode
		{
			get { return m_ReturnCodeTextBox.Text; }
		}
	}
}
