// Stand-in for Windows' HTML Help viewer (hh.exe), which MainForm.ShowHelp starts as
// "hh.exe <file.chm>[::/<topic>]". There is no help viewer here: it checks that the help file
// exists and says which topic it would show, on standard output, or why it cannot, with exit code 1.
using System;
using System.IO;

namespace HtmlHelp
{
	static class HH
	{
		static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("hh: usage: hh <file.chm>[::/<topic>]");
				return 1;
			}
			string target = string.Join(" ", args);
			int separator = target.IndexOf("::/", StringComparison.Ordinal);
			string file = separator < 0 ? target : target.Substring(0, separator);
			string topic = separator < 0 ? "(contents)" : target.Substring(separator + 3);
			if (!File.Exists(file))
			{
				Console.Error.WriteLine("hh: cannot open the file: " + file);
				return 1;
			}
			Console.WriteLine("hh: " + file + ": topic " + topic);
			return 0;
		}
	}
}
