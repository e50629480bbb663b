/*
 * A WinForms user control collects a licence name and a five-part registration key, checks the
 * pair through the Registrar, and reports the result to its host through two events. Initialise
 * must run first: it stores the Registrar that every text-change handler queries, fills the boxes
 * from saved values, and hooks Ctrl+V. Each edit runs OnKeyTextBoxTextChanged, which re-validates,
 * enables Submit and shows or hides the invalid-key label. Paste helpers split clipboard text into
 * a name line and a key line. Submit only raises an event, so the host reads KeyName and KeyValue
 * itself; the website link opens a modal form and passes its return code on.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElroTia.AlraDex;
using BRIVOBEXCoreCLR;


namespace ElroTia.ElroTiaReg
{
    public partial class RegistrationControl : UserControl
    {
        public delegate void SubmitButtonClickedHandler();
        public delegate void RegisterViaWebsiteButtonClickedHandler(string key_name, string key_value, string return_code);
        /// <summary>
        /// Carries no data; subscribers read KeyName and KeyValue when it fires.
        /// </summary>
        public event SubmitButtonClickedHandler SubmitButtonClicked;
        public event RegisterViaWebsiteButtonClickedHandler RegisterViaWebsiteButtonClicked;

        public RegistrationControl()
        {
            InitializeComponent();
        }

        private Registrar                       m_Registrar;
        private bool                            m_KeyTextBoxTextChanged;
        private System.Drawing.Icon             m_Icon;

        /// <summary>
        /// The registrar is assigned before any Text is set, because setting Text fires TextChanged
        /// handlers that call m_Registrar.IsValidRegistrationNameKeyPair.
        /// </summary>
        public void Initialise(Registrar registrar, string email, string reg_key, Icon icon)
        {
            m_Registrar = registrar;

            // Logs the email but only whether a key is present, never its value.
            Log.WriteLine("elrotiareg: SetInitialValues: " + email + " " + (reg_key == null ? "null" : "<key set>"));
            m_KeyNameTextBox.Text = email;
            m_Icon = icon;

            // A saved key fills the boxes only if it splits on hyphens into exactly five fields;
            // otherwise the boxes keep their current text, such as the "00000" placeholders.
            if (!string.IsNullOrEmpty(reg_key))
            {
                string[] fields = reg_key.Split('-');

                if (fields.Length == 5)
                {
                    m_KeyValueTextBox1.Text = fields[0];
                    m_KeyValueTextBox2.Text = fields[1];
                    m_KeyValueTextBox3.Text = fields[2];
                    m_KeyValueTextBox4.Text = fields[3];
                    m_KeyValueTextBox5.Text = fields[4];
                }
            }

            // Add hooks for ctrl-v

            m_KeyNameTextBox.KeyDown += OnKeyNameTextBoxKeyDown;
            m_KeyValueTextBox1.KeyDown += OnKeyValueTextBox1KeyDown;
        }

        /// <summary>
        /// Takes over Ctrl+V only when the clipboard holds both a key line and a line before it;
        /// otherwise the box does a normal paste.
        /// </summary>
        private void OnKeyNameTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.V)
            {
                string name = ExtractNameFromClipboard();
                string key = ExtractKeyFromClipboard();

                if (name != "" && key != "")
                {
                    PasteName(name);
                    PasteKey(key);
                    // Stops the text box's own paste from also inserting the raw clipboard text.
                    e.SuppressKeyPress = true;
                }
            }
        }

        /// <summary>
        /// Ctrl+V in the first key box spreads a full 29-character key across all five boxes
        /// instead of pasting it into one five-character box.
        /// </summary>
        private void OnKeyValueTextBox1KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.V)
            {
                string key = ExtractKeyFromClipboard();

                if (key != "")
                {
                    PasteKey(key);
                    e.SuppressKeyPress = true;
                }
            }
        }

        /// <summary>
        /// Moves focus on once the caret reaches the fifth character, so a key can be typed
        /// straight through.
        /// </summary>
        private void KeyTextBox1TextChanged(object sender, EventArgs e)
        {
            if (m_KeyValueTextBox1.SelectionStart == m_KeyValueTextBox1.MaxLength)
            {
                m_KeyValueTextBox2.Select();
            }

            OnKeyTextBoxTextChanged();
        }

        private void KeyTextBox2TextChanged(object sender, EventArgs e)
        {
            // Compares against the first box's MaxLength; the designer sets 5 for every key box,
            // so the limit is the same.
            if (m_KeyValueTextBox2.SelectionStart == m_KeyValueTextBox1.MaxLength)
            {
                m_KeyValueTextBox3.Select();
            }

            OnKeyTextBoxTextChanged();
        }

        private void KeyTextBox3TextChanged(object sender, EventArgs e)
        {
            if (m_KeyValueTextBox3.SelectionStart == m_KeyValueTextBox1.MaxLength)
            {
                m_KeyValueTextBox4.Select();
            }

            OnKeyTextBoxTextChanged();
        }

        private void KeyTextBox4TextChanged(object sender, EventArgs e)
        {
            if (m_KeyValueTextBox4.SelectionStart == m_KeyValueTextBox1.MaxLength)
            {
                m_KeyValueTextBox5.Select();
            }

            OnKeyTextBoxTextChanged();
        }

        private void KeyTextBox5TextChanged(object sender, EventArgs e)
        {
            if (m_KeyValueTextBox5.SelectionStart == m_KeyValueTextBox1.MaxLength)
            {
                // The last box passes focus to Submit rather than to another key box.
                m_SubmitButton.Select();
            }

            OnKeyTextBoxTextChanged();
        }

        /// <summary>
        /// Shared by every edit and paste path, so validity, label visibility and text colour stay
        /// in step with the boxes.
        /// </summary>
        private void OnKeyTextBoxTextChanged()
        {
            UpdateSubmitButtonStatus();
            UpdateKeyTextBoxStatus();
            // Once set, KeyTextBoxMouseClick no longer clears the boxes.
            m_KeyTextBoxTextChanged = true;
        }

        /// <summary>
        /// The designer draws the "00000" placeholders in silver; any change switches all five
        /// boxes to the normal text colour.
        /// </summary>
        private void UpdateKeyTextBoxStatus()
        {
            m_KeyValueTextBox1.ForeColor = SystemColors.WindowText;
            m_KeyValueTextBox2.ForeColor = SystemColors.WindowText;
            m_KeyValueTextBox3.ForeColor = SystemColors.WindowText;
            m_KeyValueTextBox4.ForeColor = SystemColors.WindowText;
            m_KeyValueTextBox5.ForeColor = SystemColors.WindowText;
        }

        private void UpdateSubmitButtonStatus()
        {
            bool valid_key = m_Registrar.IsValidRegistrationNameKeyPair(m_KeyNameTextBox.Text, KeyValue);

            m_SubmitButton.Enabled = valid_key;
            // The red label appears only when all five parts are filled with non-placeholder
            // values and the pair is still rejected, so a half-typed key shows no error.
            m_InvalidKeyLabel.Visible = RegKeyEntered && !valid_key;
        }

        private bool RegKeyEntered
        {
            get
            {
                // Every box must hold exactly five characters and none may still read "00000".
                bool entered = m_KeyValueTextBox1.Text.Length == 5
                            && m_KeyValueTextBox2.Text.Length == 5
                            && m_KeyValueTextBox3.Text.Length == 5
                            && m_KeyValueTextBox4.Text.Length == 5
                            && m_KeyValueTextBox5.Text.Length == 5
                            && m_KeyValueTextBox1.Text != "00000"
                            && m_KeyValueTextBox2.Text != "00000"
                            && m_KeyValueTextBox3.Text != "00000"
                            && m_KeyValueTextBox4.Text != "00000"
                            && m_KeyValueTextBox5.Text != "00000";

                return entered;
            }
        }

        private string GetKeyValueFromTextBoxes()
        {
            // Joins the parts with hyphens and lowercases the result, e.g. "ABCDE" plus four more
            // parts gives "abcde-....-....".
            string key_value = (m_KeyValueTextBox1.Text + "-"
                             + m_KeyValueTextBox2.Text + "-"
                             + m_KeyValueTextBox3.Text + "-"
                             + m_KeyValueTextBox4.Text + "-"
                             + m_KeyValueTextBox5.Text).ToLower();

            return key_value;
        }

        /// <summary>
        /// Wired only to the first key box. Until the user has changed any key text, a click clears
        /// the boxes if they all still hold the placeholder.
        /// </summary>
        private void KeyTextBoxMouseClick(object sender, MouseEventArgs e)
        {
            if (!m_KeyTextBoxTextChanged)
            {
                if (m_KeyValueTextBox1.Text == "00000" &&
                    m_KeyValueTextBox2.Text == "00000" &&
                    m_KeyValueTextBox3.Text == "00000" &&
                    m_KeyValueTextBox4.Text == "00000" &&
                    m_KeyValueTextBox5.Text == "00000")
                {
                    m_KeyValueTextBox1.Clear();
                    m_KeyValueTextBox2.Clear();
                    m_KeyValueTextBox3.Clear();
                    m_KeyValueTextBox4.Clear();
                    m_KeyValueTextBox5.Clear();
                }
                OnKeyTextBoxTextChanged();
            }
        }

        private static bool IsNumber(char c)
        {
            return c >= '0' && c <= '9';
        }

        /// <summary>
        /// A key-shaped string is never a name. Otherwise text passes if it ends in a hyphen and
        /// three digits, e.g. "name-123" (length 8, text[4] is '-'), or if it contains "@".
        /// </summary>
        private static bool LooksLikeName(string text)
        {
            if (LooksLikeKey(text))
            {
                return false;
            }

            if (text.Length > 4 && 
                text[text.Length - 4] == '-' &&
                IsNumber(text[text.Length - 3]) &&
                IsNumber(text[text.Length - 2]) &&
                IsNumber(text[text.Length - 1]))
                    {
                        return true;
                    }

            return text.Contains("@");
        }

        private void PasteButtonClick(object sender, EventArgs e)
        {
            string name = ExtractNameFromClipboard();
            string key = ExtractKeyFromClipboard();

            // With no key line on the clipboard, the whole trimmed, lowercased text may still be
            // pasted as a name; anything else gets an error message.
            if (name == "" && key == "")
            {
                string text = Clipboard.GetText().Trim().ToLower();

                if (LooksLikeName(text))
                {
                    PasteName(text);
                    return;
                }

                MessageBox.Show("Data on clipboard is not a valid registration key");
                return;
            }

            // Name and key are pasted independently, although ExtractNameFromClipboard only finds
            // a name when it also finds a key.
            if (name != "")
            {
                PasteName(name);
            }

            if (key != "")
            {
                PasteKey(key);
            }
        }

        /// <summary>
        /// Checks only the total length of 29 and a count of four hyphens, not where the hyphens
        /// sit; 29 - 4 leaves the 25 characters PasteKey expects.
        /// </summary>
        private static bool LooksLikeKey(string text)
        {
            text = text.Trim();

            int num_hyphens = 0;
            foreach (char ch in text)
            {
                if (ch == '-')
                {
                    ++num_hyphens;
                }
            }

            return text.Length == 29 && num_hyphens == 4;
        }

        /// <summary>
        /// Splits on '\n' and returns the trimmed line just before the first key-shaped line; a key
        /// on the first line yields no name.
        /// </summary>
        private static string ExtractNameFromClipboard()
        {
            string[] fields = Clipboard.GetText().Trim().ToLower().Split('\n');

            for (int i = 0; i < fields.Length; ++i)
            {
                string field = fields[i].Trim();

                if (LooksLikeKey(field) && i > 0)
                {
                    string name = fields[i - 1];

                    return name.Trim();
                }
            }

            return "";
        }

        private static string ExtractKeyFromClipboard()
        {
            // Lines may keep a trailing '\r' from CRLF text; LooksLikeKey trims before measuring
            // and the match is trimmed on return.
            string[] fields = Clipboard.GetText().Trim().ToLower().Split('\n');

            foreach (string s in fields)
            {
                if (LooksLikeKey(s))
                {
                    return s.Trim();
                }
            }

            return "";
        }

        private void PasteName(string name)
        {
            m_KeyNameTextBox.Text = name.Trim();
            OnKeyTextBoxTextChanged();
        }

        private void PasteKey(string key)
        {
            // After the hyphens go, 25 characters remain and are cut into five parts, e.g.
            // "abcde-fghij-klmno-pqrst-uvwxy" gives "abcde", "fghij", "klmno", "pqrst", "uvwxy".
            string key_value = key.Replace("-", "");

            m_KeyValueTextBox1.Text = key_value.Substring(0, 5);
            m_KeyValueTextBox2.Text = key_value.Substring(5, 5);
            m_KeyValueTextBox3.Text = key_value.Substring(10, 5);
            m_KeyValueTextBox4.Text = key_value.Substring(15, 5);
            m_KeyValueTextBox5.Text = key_value.Substring(20, 5);
            OnKeyTextBoxTextChanged();
        }

        public string KeyName
        {
            // Returned untrimmed; EmailTextBoxLeave trims it only when focus leaves the box.
            get { return m_KeyNameTextBox.Text; }
        }

        public string KeyValue
        {
            // Rebuilt from the boxes on each read, so it is always lowercase and hyphenated.
            get { return GetKeyValueFromTextBoxes(); }
        }

        private void SubmitButtonClickedEvent(object sender, EventArgs e)
        {
            if (SubmitButtonClicked != null)
            {
                SubmitButtonClicked();
            }
        }

        /// <summary>
        /// A name change re-validates the pair, but unlike key edits it leaves the key text colour
        /// and the text-changed flag alone.
        /// </summary>
        private void EMailTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateSubmitButtonStatus();
        }

        private void EmailTextBoxLeave(object sender, EventArgs e)
        {
            m_KeyNameTextBox.Text = m_KeyNameTextBox.Text.Trim();
        }

        /// <summary>
        /// Validates again here because the link stays clickable even when Submit is disabled.
        /// </summary>
        private void RegisterViaWebsiteClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (!m_Registrar.IsValidRegistrationNameKeyPair(m_KeyNameTextBox.Text, KeyValue))
            {
                MessageBox.Show("Please enter a valid registration key",
                                "FastFind",
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            string code = m_Registrar.GetRegisterViaWebsiteCode(m_KeyNameTextBox.Text, KeyValue);
            RegisterViaWebsiteForm register_via_website_form = new RegisterViaWebsiteForm(m_Registrar.RegisterWebsite, code, m_Icon);

            // The event fires only when the dialog closes with OK, carrying the trimmed return
            // code along with the current name and key.
            if (register_via_website_form.ShowDialog() == DialogResult.OK)
            {
                string return_code = register_via_website_form.ReturnCode.Trim();
                if (RegisterViaWebsiteButtonClicked != null)
                {
                    RegisterViaWebsiteButtonClicked(m_KeyNameTextBox.Text, KeyValue, return_code);
                }
            }
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            register_via_website_form.Dispose();
        }
    }
}
