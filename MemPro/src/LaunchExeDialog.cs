/*
 * Collects a program path, its arguments and a working directory in three text fields. A Browse
 * button fills the path from a file dialog, and the three properties read the fields' current
 * text.
 */
using System;
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Asks for the program to launch, its arguments and working folder (the program's own folder
	/// when left empty).
	/// </summary>
	class LaunchExeDialog : DialogForm
	{
		private readonly TextBox m_ExeTextBox;
		private readonly TextBox m_ArgsTextBox;
		private readonly TextBox m_WorkingDirTextBox;

		public LaunchExeDialog(string exe, string args, string working_dir, string pdb_path)
			: base("Launch", 520)
		{
			m_ExeTextBox = AddField("Executable:", exe, 80);
			AddRowButton("Browse...", 80, BrowseButtonClick);
			m_ArgsTextBox = AddField("Arguments:", args);
			m_WorkingDirTextBox = AddField("Working directory:", working_dir);
			AddButtons("Launch", DialogResult.OK, "Cancel", DialogResult.Cancel);
		}

		private void BrowseButtonClick(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Programs (*.exe)|*.exe|All files (*.*)|*.*";
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				// Only an OK from the file dialog replaces the typed path, so cancelling it leaves
				// the field as it was.
				m_ExeTextBox.Text = dialog.FileName;
			}
		}

		public string ExePath
		{
			// ExePath and WorkingDir are trimmed but Args is not, so any leading or trailing
			// spaces in the arguments are kept exactly as typed.
			get { return m_ExeTextBox.Text.Trim(); }
		}

		public string Args
		{
			get { return m_ArgsTextBox.Text; }
		}

		public string WorkingDir
		{
			get { return m_WorkingDirTextBox.Text.Trim(); }
		}
	}
}
