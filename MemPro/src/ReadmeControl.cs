/*
 * A user control whose only child is a docked, read-only, borderless rich text box holding fixed
 * getting-started instructions, titled "Readme" through Text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Shown once, on the first run: how to start profiling.
	/// </summary>
	class ReadmeControl : UserControl
	{
		public ReadmeControl()
		{
			Text = "Readme";
			RichTextBox text_box = new RichTextBox();
			text_box.Dock = DockStyle.Fill;
			// ReadOnly stops editing but still lets the user select and copy the instructions.
			text_box.ReadOnly = true;
			text_box.BorderStyle = BorderStyle.None;
			text_box.BackColor = Color.White;
			text_box.Font = new Font(FontFamily.GenericSansSerif, 10f);
			// The text is assigned as plain Text, not Rtf, so the numbered steps are laid out only
			// by leading spaces and line breaks. In a proportional font, their indents may not
			// line up exactly.
			text_box.Text =
				"Welcome to MemPro\n\n" +
				"MemPro records every allocation and free of a program that carries the MemPro client library.\n\n" +
				"Getting started\n" +
				" 1. Press Launch to start your program and connect to it, or start it yourself and press Connect.\n" +
				"    The \"...\" buttons set the program, the address and the port.\n" +
				" 2. While connected, the graph shows the program's memory over time and the sizes of its allocations.\n" +
				" 3. Take an Allocation Snapshot at any time. A Memory Snapshot also captures the memory contents, which\n" +
				"    finding leaks needs.\n" +
				" 4. Select a snapshot on the left and open a view of it: Call Tree, Functions, Types, Leaks or Page View.\n" +
				" 5. Disconnect takes a last snapshot. Save the session to open it again later.\n\n" +
				"Set the symbol paths (Settings > Symbols) so callstacks show function names.\n" +
				"Press the ? buttons or Help > View Help for more.";
			Controls.Add(text_box);
		}
	}
}
