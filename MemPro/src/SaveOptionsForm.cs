/*
 * Offers three check boxes, each started from the caller's current choice and labelled with that
 * file's size. Once the dialog returns, the caller reads what was ticked from the three Embed
 * properties, which give each box's Checked state at the time of reading.
 */
using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Asked when a session with its files would be large: which files go into the .mempro file.
	/// </summary>
	class SaveOptionsForm : DialogForm
	{
		private readonly CheckBox m_EmbedAllocsFile;
		private readonly CheckBox m_EmbedPdbFiles;
		private readonly CheckBox m_EmbedMemoryCapture;

		public SaveOptionsForm(bool embed_allocs_file, bool embed_pdb_files, bool embed_memory_capture, long allocs_file_size, long pdb_size, long memory_capture_size)
			: base("Save Options", 420)
		{
			AddText("This session is large. Choose what to embed in the .mempro file:", 20);
			m_EmbedAllocsFile = AddCheck("Allocations file (" + SizeText(allocs_file_size) + ", needed for the history view)", embed_allocs_file);
			m_EmbedPdbFiles = AddCheck("Symbol files (" + SizeText(pdb_size) + ")", embed_pdb_files);
			m_EmbedMemoryCapture = AddCheck("Memory capture (" + SizeText(memory_capture_size) + ")", embed_memory_capture);
			AddButtons("Save", DialogResult.OK);
		}

		/// <summary>
		/// Always megabytes whatever units are chosen, with one decimal: 1,572,864 bytes reads "1.5
		/// MB".
		/// </summary>
		private static string SizeText(long bytes)
		{
			return Utils.GetMemString(bytes, Units.MB) + " MB";
		}

		public bool EmbedAllocsFile
		{
			get { return m_EmbedAllocsFile.Checked; }
		}

		public bool EmbedPdbFiles
		{
			get { return m_EmbedPdbFiles.Checked; }
		}

		public bool EmbedMemoryCapture
		{
			get { return m_EmbedMemoryCapture.Checked; }
		}
	}
}
