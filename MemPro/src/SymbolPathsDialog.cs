using System.Windows.Forms;

namespace MemPro
{
	/// <summary>
	/// Edits the folders searched for symbol files and source files, one per line. OK stores them
	/// in the settings.
	/// </summary>
	class SymbolPathsDialog : DialogForm
	{
		public SymbolPathsDialog(Settings settings)
			: base("Symbol Paths", 560)
		{
			AddText("Symbol files are looked for beside each module and in these folders.", 18);
			TextBox symbol_paths = AddLines("Symbol paths:", settings.SymbolPaths, 110);
			TextBox source_paths = AddLines("Source file paths:", settings.SourceFilePaths, 80);
			AddButtons("OK", DialogResult.OK, "Cancel", DialogResult.Cancel);
			FormClosed += (sender, e) =>
			{
				if (DialogResult == DialogResult.OK)
				{
					settings.SymbolPaths = ToList(symbol_paths.Lines);
					settings.SourceFilePaths = ToList(source_paths.Lines);
					settings.Write();
				}
			};
		}
	}
}
