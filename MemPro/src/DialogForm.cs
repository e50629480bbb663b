/*
 * Derived dialogs call the Add methods in the order their rows should appear. Each method places
 * its control at the running offset m_Y and moves that offset down by the row's height plus a gap.
 * AddButtons must come last: it lays out the buttons right to left on a final row and sets the
 * client height to fit everything above them. Fields sit to the right of a fixed-width label
 * column, and the static helpers parse, tidy or open values that the dialogs collect.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// The layout shared by MemPro's small dialogs: rows added from the top, buttons at the
	/// bottom right. The first button accepts, a Cancel or No button cancels.
	/// </summary>
	class DialogForm : Form
	{
		private const int m_Margin = 12;
		private const int m_LabelWidth = 130;
		/// <summary>
		/// Top of the next row, in client coordinates.
		/// </summary>
		private int m_Y = m_Margin;

		protected DialogForm(string title, int width)
		{
			Text = title;
			ClientSize = new Size(width, 100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Icon = Resource1.Icon;
		}

		private int FieldWidth
		{
			// With a width of 360 this gives 360 - 130 - 24 = 206 pixels for a field.
			get { return ClientSize.Width - m_LabelWidth - 2 * m_Margin; }
		}

		protected Label AddText(string text, int height)
		{
			Label label = new Label();
			label.Text = text;
			label.SetBounds(m_Margin, m_Y, ClientSize.Width - 2 * m_Margin, height);
			Controls.Add(label);
			m_Y += height + 6;
			return label;
		}

		protected TextBox AddField(string label, string text)
		{
			return AddField(label, text, 0);
		}

		/// <summary>
		/// A text box after a label; it leaves room at its right for a button as wide as
		/// button_width.
		/// </summary>
		protected TextBox AddField(string label, string text, int button_width)
		{
			AddLabel(label);
			TextBox text_box = new TextBox();
			text_box.Text = text ?? "";
			// Subtracting button_width leaves the right end of the row free for AddRowButton.
			text_box.SetBounds(m_Margin + m_LabelWidth, m_Y, FieldWidth - button_width, 20);
			Controls.Add(text_box);
			m_Y += 28;
			return text_box;
		}

		/// <summary>
		/// A button at the right end of the row just added.
		/// </summary>
		protected Button AddRowButton(string text, int width, EventHandler click)
		{
			Button button = new Button();
			button.Text = text;
			// m_Y - 29 assumes that the previous call was AddField, which moved m_Y down by 28.
			// With width 80 on a 360-wide dialog, the button starts at 272 and is 76 wide, while
			// the field ends at 142 + 126 = 268, leaving a 4-pixel gap.
			button.SetBounds(ClientSize.Width - m_Margin - width + 4, m_Y - 29, width - 4, 22);
			button.Click += click;
			Controls.Add(button);
			return button;
		}

		/// <summary>
		/// A text box of one entry per line.
		/// </summary>
		protected TextBox AddLines(string label, IEnumerable<string> lines, int height)
		{
			AddLabel(label);
			TextBox text_box = new TextBox();
			text_box.Multiline = true;
			text_box.ScrollBars = ScrollBars.Vertical;
			// Copies the sequence into an array, because Lines takes a string array.
			text_box.Lines = new List<string>(lines).ToArray();
			text_box.SetBounds(m_Margin + m_LabelWidth, m_Y, FieldWidth, height);
			Controls.Add(text_box);
			m_Y += height + 8;
			return text_box;
		}

		protected CheckBox AddCheck(string text, bool value)
		{
			CheckBox check_box = new CheckBox();
			check_box.Text = text;
			check_box.Checked = value;
			check_box.SetBounds(m_Margin, m_Y, ClientSize.Width - 2 * m_Margin, 22);
			Controls.Add(check_box);
			m_Y += 26;
			return check_box;
		}

		protected ComboBox AddChoice(string label, object[] items, int selected_index)
		{
			AddLabel(label);
			ComboBox combo_box = new ComboBox();
			combo_box.DropDownStyle = ComboBoxStyle.DropDownList;
			combo_box.Items.AddRange(items);
			// selected_index must be -1 or within the items; otherwise the ComboBox throws
			// ArgumentOutOfRangeException.
			combo_box.SelectedIndex = selected_index;
			combo_box.SetBounds(m_Margin + m_LabelWidth, m_Y, FieldWidth, 21);
			Controls.Add(combo_box);
			m_Y += 28;
			return combo_box;
		}

		private void AddLabel(string text)
		{
			Label label = new Label();
			label.Text = text;
			// Set 3 pixels lower so the label text lines up with the text inside the box beside
			// it.
			label.SetBounds(m_Margin, m_Y + 3, m_LabelWidth - 4, 20);
			Controls.Add(label);
		}

		protected void AddButtons(params object[] text_result_pairs)
		{
			m_Y += 6;
			int x = ClientSize.Width - m_Margin;
			// Pairs must alternate text and DialogResult. Walking them from the last pair means
			// the last button is rightmost, and each step moves x left by the button width plus an
			// 8-pixel gap.
			for (int i = text_result_pairs.Length - 2; i >= 0; i -= 2)
			{
				Button button = new Button();
				button.Text = (string)text_result_pairs[i];
				button.DialogResult = (DialogResult)text_result_pairs[i + 1];
				// Each button is at least 80 pixels wide and grows for longer text.
				int width = Math.Max(80, TextRenderer.MeasureText(button.Text, button.Font).Width + 16);
				x -= width;
				button.SetBounds(x, m_Y, width, 26);
				x -= 8;
				Controls.Add(button);
				// The first pair, leftmost on screen, becomes the accept button.
				if (i == 0)
				{
					AcceptButton = button;
				}
				// Later assignments overwrite earlier ones, so when several buttons are Cancel or
				// No, the one listed earliest becomes the cancel button.
				if (button.DialogResult == DialogResult.Cancel || button.DialogResult == DialogResult.No)
				{
					CancelButton = button;
				}
			}
			// The final height is the top of the button row plus the 26-pixel button and the
			// margin.
			ClientSize = new Size(ClientSize.Width, m_Y + 26 + m_Margin);
		}

		protected static int ToInt(string text, int old_value)
		{
			int value;
			// Zero, negative or unparsable input keeps the old value: "12 " gives 12, while "0" or
			// "abc" give old_value.
			return int.TryParse(text.Trim(), out value) && value > 0 ? value : old_value;
		}

		/// <summary>
		/// Drops blank lines and trims the rest, so {" a ", "", "b"} becomes {"a", "b"}.
		/// </summary>
		protected static List<string> ToList(string[] lines)
		{
			List<string> list = new List<string>();
			foreach (string line in lines)
			{
				if (line.Trim().Length != 0)
				{
					list.Add(line.Trim());
				}
			}
			return list;
		}

		protected static void Browse(string url)
		{
			try
			{
				// If the URL can't be opened, the failure is logged and the URL is shown so the
				// user can visit it by hand.
				System.Diagnostics.Process.Start(url);
			}
			catch (Exception exception)
			{
				BRIVOBEXCoreCLR.Log.WriteLine("Failed to open " + url + ": " + exception.Message);
				MessageBox.Show("Please visit " + url, "MemPro");
			}
		}
	}
}
