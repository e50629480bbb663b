/*
 * An OK-only dialog showing Program's product name, version and manufacturer in one 100-pixel text
 * block.
 */
using System.Windows.Forms;

namespace MemPro
{
	class AboutBox : DialogForm
	{
		public AboutBox()
			: base("About MemPro", 360)
		{
			AddText(Program.ProductName + "\nVersion " + Program.Version + "\n\n" +
				"A memory profiler.\n\nCopyright " + Program.Manufacturer, 100);
			AddButtons("OK", DialogResult.OK);
		}
	}
}
