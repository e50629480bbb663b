/*
 * Holds the license name and a 25-character key split over five 5-character boxes, which start out
 * grey with the placeholder "00000". Each key edit moves focus forward when a box fills, switches
 * the text to normal colour, and re-checks the key with Registration.LooksLikeValidRegKey to
 * enable Submit or show the invalid-key label. A key can be filled from saved values, typed in, or
 * pasted as one hyphenated string. The host reads EMail and Key after the SubmitButtonClicked
 * event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BRIVOBEXCoreCLR;

namespace Registration
{
	public partial class RegistrationControl : UserControl
	{
		public RegistrationControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The boxes are filled only when the key splits into exactly five '-' parts. Otherwise the
		/// current contents stay. Setting Text fires the change handlers, which re-validate and
		/// mark the boxes as edited.
		/// </summary>
		public void SetInitialValues(string email, string reg_key)
		{
			Log.WriteLine("SetInitialValues: " + email + " " + (reg_key != null ? "(key set)" : "null"));
			m_EmailTextBox.Text = email;
			if (!string.IsNullOrEmpty(reg_key)) {
				var keys = reg_key.Split ('-');
				if (keys.Length == 5) {
					m_KeyTextBox1.Text = keys[0];
					m_KeyTextBox2.Text = keys[1];
					m_KeyTextBox3.Text = keys[2];
					m_KeyTextBox4.Text = keys[3];
					m_KeyTextBox5.Text = keys[4];
				}
			}
		}

		/// <summary>
		/// When the caret reaches position 5, the box is full and focus jumps to the next box. Box
		/// five jumps to Submit. All five boxes use MaxLength 5, so comparing with box one's limit
		/// gives the same result.
		/// </summary>
		void KeyTextBox1TextChanged (object sender, EventArgs e)
		{
			if (m_KeyTextBox1.SelectionStart == m_KeyTextBox1.MaxLength) {
				m_KeyTextBox2.Select ();
			}
			OnKeyTextBoxTextChanged ();
		}

		void KeyTextBox2TextChanged (object sender, EventArgs e)
		{
			if (m_KeyTextBox2.SelectionStart == m_KeyTextBox1.MaxLength) {
				m_KeyTextBox3.Select ();
			}
			OnKeyTextBoxTextChanged ();
		}

		void KeyTextBox3TextChanged (object sender, EventArgs e)
		{
			if (m_KeyTextBox3.SelectionStart == m_KeyTextBox1.MaxLength) {
				m_KeyTextBox4.Select ();
			}
			OnKeyTextBoxTextChanged ();
		}
		
		void KeyTextBox4TextChanged (object sender, EventArgs e)
		{
			if (m_KeyTextBox4.SelectionStart == m_KeyTextBox1.MaxLength) {
				m_KeyTextBox5.Select ();
			}
			OnKeyTextBoxTextChanged ();
		}

		void KeyTextBox5TextChanged (object sender, EventArgs e)
		{
			if (m_KeyTextBox5.SelectionStart == m_KeyTextBox1.MaxLength) {
				m_SubmitButton.Select ();
			}
			OnKeyTextBoxTextChanged ();
		}

		/// <summary>
		/// Setting the flag makes a later mouse click leave the typed or restored text alone.
		/// </summary>
		private void OnKeyTextBoxTextChanged ()
		{
			UpdateSubmitButtonStatus ();
			UpdateKeyTextBoxStatus ();
			m_KeyTextBoxTextChanged = true;
		}

		private void UpdateKeyTextBoxStatus ()
		{
			m_KeyTextBox1.ForeColor = SystemColors.WindowText;
			m_KeyTextBox2.ForeColor = SystemColors.WindowText;
			m_KeyTextBox3.ForeColor = SystemColors.WindowText;
			m_KeyTextBox4.ForeColor = SystemColors.WindowText;
			m_KeyTextBox5.ForeColor = SystemColors.WindowText;
		}

		private void UpdateSubmitButtonStatus ()
		{
			var reg_key = GetRegKeyFromTextBoxes();
			bool valid_reg_key = Registration.LooksLikeValidRegKey (m_EmailTextBox.Text, reg_key, true);
			m_SubmitButton.Enabled = valid_reg_key;

			// The warning appears only when all five boxes hold a full non-placeholder group that
			// is still rejected, not while the user is part-way through typing.
			m_InvalidKeyLabel.Visible = RegKeyEntered && !valid_reg_key;
		}

		private bool RegKeyEntered { 
			get {
				// Every box must hold exactly five characters, and none may still be the "00000"
				// placeholder.
				return (m_KeyTextBox1.Text.Length == 5 &&
					m_KeyTextBox2.Text.Length == 5 &&
					m_KeyTextBox3.Text.Length == 5 &&
					m_KeyTextBox4.Text.Length == 5 &&
					m_KeyTextBox5.Text.Length == 5) &&

				m_KeyTextBox1.Text != "00000" &&
				m_KeyTextBox2.Text != "00000" &&
				m_KeyTextBox3.Text != "00000" &&
				m_KeyTextBox4.Text != "00000" &&
				m_KeyTextBox5.Text != "00000";
			}
		}

		/// <summary>
		/// Lowercased so that validation and callers see one case. For example, "AbCde" in box one
		/// becomes "abcde-...".
		/// </summary>
		private string GetRegKeyFromTextBoxes ()
		{
			return (m_KeyTextBox1.Text +
				"-" +
				m_KeyTextBox2.Text +
				"-" +
				m_KeyTextBox3.Text +
				"-" +
				m_KeyTextBox4.Text +
				"-" +
				m_KeyTextBox5.Text).ToLower ();
		}

		void KeyTextBoxMouseClick (object sender, MouseEventArgs e)
		{
			// Acts only before any edit. When all boxes still show the placeholder, they are
			// cleared. Clearing fires TextChanged, which sets the flag, and the explicit call
			// below sets it in any case, so this happens once.
			if (!m_KeyTextBoxTextChanged) {
				if (m_KeyTextBox1.Text == "00000" &&
					m_KeyTextBox2.Text == "00000" &&
					m_KeyTextBox3.Text == "00000" &&
					m_KeyTextBox4.Text == "00000" &&
				    m_KeyTextBox5.Text == "00000") {
					m_KeyTextBox1.Clear ();
					m_KeyTextBox2.Clear ();
					m_KeyTextBox3.Clear ();
					m_KeyTextBox4.Clear ();
					m_KeyTextBox5.Clear ();
				}
				OnKeyTextBoxTextChanged ();
			}
		}

		void PasteButtonClick (object sender, EventArgs e)
		{
      string clipboard_data = Clipboard.GetText();
    	if (!string.IsNullOrEmpty(clipboard_data))
    	{
    		clipboard_data = clipboard_data.Trim ().ToLower();
    		var email_address = string.IsNullOrEmpty (m_EmailTextBox.Text) ? null : m_EmailTextBox.Text;
    		// The expected form is 29 characters, for example "abcde-fghij-klmno-pqrst-uvwxy": 25
    		// key characters plus four hyphens. The email check is skipped when no email has been
    		// entered yet. After the hyphens are removed, the first 25 characters are split into
    		// five groups of five.
    		if (clipboard_data.Length == 29 && clipboard_data.Contains ("-")
    			&& clipboard_data.Replace ("-", "").Length >= 25
    			&& (string.IsNullOrEmpty (email_address) || Registration.LooksLikeValidRegKey (email_address, clipboard_data, false)))
    		{
    			clipboard_data = clipboard_data.Replace ("-", "");
    			m_KeyTextBox1.Text = clipboard_data.Substring (0, 5);
    			m_KeyTextBox2.Text = clipboard_data.Substring (5, 5);
    			m_KeyTextBox3.Text = clipboard_data.Substring (10, 5);
    			m_KeyTextBox4.Text = clipboard_data.Substring (15, 5);
    			m_KeyTextBox5.Text = clipboard_data.Substring (20, 5);
    			OnKeyTextBoxTextChanged ();
    		} else {
    			MessageBox.Show ("Data on clipboard is not a valid registration key");
    		}
      }
		}

		public string EMail { get { return m_EmailTextBox.Text; } }
		public string Key { get { return GetRegKeyFromTextBoxes (); } }

		public delegate void SubmitButtonClickedHandler();
		public event SubmitButtonClickedHandler SubmitButtonClicked;
		void SubmitButtonClickedEvent (object sender, EventArgs e)
		{
			if (SubmitButtonClicked != null) {
				SubmitButtonClicked ();
			}
		}

		void EMailTextBoxTextChanged (object sender, EventArgs e)
		{
			UpdateSubmitButtonStatus ();
		}

		/// <summary>
		/// Trimming may change the text, which raises TextChanged and so re-validates the Submit
		/// button.
		/// </summary>
		void EmailTextBoxLeave (object sender, EventArgs e)
		{
			m_EmailTextBox.Text = m_EmailTextBox.Text.Trim ();
		}

		/// <summary>
		/// False until the first key edit, restored value, paste or click. Until then, a click may
		/// clear the placeholders.
		/// </summary>
		bool m_KeyTextBoxTextChanged = false;
	}
}
