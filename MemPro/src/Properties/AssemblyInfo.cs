// The tests drive MainForm and its parts directly, behind the install check.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MemPro.Tests")]
