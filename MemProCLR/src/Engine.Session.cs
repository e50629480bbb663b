/*
 * Resolves callstack addresses to function names through per-module text symbol files, hides
 * frames that match wildcard filters, and names each callstack's type. It also saves and loads
 * sessions, replays recorded dumps, and exports memory per function as CSV. AddCallstack interns
 * frame lists into m_Stacks, and the resulting id indexes m_Stacks, m_TypeNames and the cached
 * native callstack handles. m_Symbols maps frame addresses to resolved text; UpdateSymbols fills
 * it after LoadModules has parsed the symbol files. The long-running calls (symbol loading, type
 * naming, session read and write) set m_Finished in a finally block, so a waiting caller sees
 * completion even when they fail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using MemProCLR;
using MemProCLR.MemProVMemStats;

/// <summary>
/// The engine: modules and symbols, callstacks and their filters, type names, the .mempro session
/// file and the replay of a .mempro_dump, the CSV export.
/// </summary>
internal partial class Engine
{
	/// <summary>
	/// ReadMemProFile rejects a file whose first value differs from FileMagic (FailedToOpenFile) or
	/// whose version differs from FileVersion (BadVersion). Nothing in the layout is versioned per
	/// field, so any change to the section layout needs a new FileVersion.
	/// </summary>
	const uint FileMagic = 0x46505250;
	const int FileVersion = 2;

	/// <summary>
	/// Path and base together identify a module, since AddModule deduplicates on both. m_Size
	/// bounds the addresses Resolve accepts. A non-null m_Lines means the symbols are parsed, and
	/// LoadModules then skips the module.
	/// </summary>
	internal class ModuleData
	{
		public string m_Path;
		public ulong m_Base;
		public ulong m_Size;
		public string m_SymbolFile;
		public string m_SymbolText;
		/// <summary>
		/// Sorted by ascending offset, which the binary search in Resolve requires.
		/// </summary>
		public SymbolLine[] m_Lines;
	}

	internal struct SymbolLine
	{
		public ulong m_Offset;
		public string m_Function;
		public string m_File;
		public int m_Line;
	}

	static List<string> m_SymbolPaths = new List<string>();
	static List<string> m_SourcePaths = new List<string>();
	/// <summary>
	/// Compiled wildcard patterns. VisibleFrames hides a frame whose function name matches any of
	/// them, which changes the frames shown, the type names and the CSV export.
	/// </summary>
	static List<Regex> m_Filters = new List<Regex>();
	static List<ModuleData> m_Modules;
	/// <summary>
	/// Resolved text per frame address; Symbol falls back to hex for any address not present here.
	/// </summary>
	static Dictionary<ulong, string> m_Symbols;
	static Dictionary<int, string> m_TypeNames;
	/// <summary>
	/// Cleared whenever a new module appears or the symbol paths change, so callers can tell that
	/// LoadSymbolFiles has to run again.
	/// </summary>
	static bool m_SymbolFilesLoaded;
	/// <summary>
	/// Path of the dump replayed last; WriteSession embeds it only if the file still exists.
	/// </summary>
	static string m_AllocsSource;
	static ReadResult m_ReadResult;

	/// <summary>
	/// Drops only what is derived from modules; symbol paths, source paths and callstack filters
	/// survive a reset.
	/// </summary>
	static void ResetSymbols()
	{
		m_Modules = new List<ModuleData>();
		m_Symbols = new Dictionary<ulong, string>();
		m_TypeNames = new Dictionary<int, string>();
		m_SymbolFilesLoaded = false;
		m_AllocsSource = null;
	}

	/// <summary>
	/// The OperationCanceledException becomes ReadResult.Cancelled in ReadSession; it is checked
	/// between snapshots and between replayed messages.
	/// </summary>
	static void CheckCancelled()
	{
		if (m_Cancelled)
		{
			throw new OperationCanceledException();
		}
	}

	static string LocalFolder()
	{
		return m_UserLocalFolder != null ? m_UserLocalFolder : Path.GetTempPath();
	}

	#region Callstacks and symbols

	/// <summary>
	/// A new module clears m_SymbolFilesLoaded. A module already present keeps its original size,
	/// even if the caller passes a different one.
	/// </summary>
	static ModuleData AddModule(string path, ulong base_addr, ulong size)
	{
		// Unpacking a saved session's allocs meets the modules it already read.
		ModuleData module = m_Modules.Find(m => m.m_Path == path && m.m_Base == base_addr);
		if (module == null)
		{
			module = new ModuleData();
			module.m_Path = path;
			module.m_Base = base_addr;
			module.m_Size = size;
			m_Modules.Add(module);
			m_SymbolFilesLoaded = false;
		}
		return module;
	}

	/// <summary>
	/// The key joins the addresses in decimal, so identical lists share one id. Ids are dense
	/// indexes into m_Stacks in first-seen order: the first stack gets 0, the next distinct one
	/// gets 1. Reading saved stacks back in order into an empty table therefore reproduces their
	/// ids.
	/// </summary>
	static int AddCallstack(ulong[] frames)
	{
		string key = string.Join(",", frames);
		int id;
		if (!m_StackIDs.TryGetValue(key, out id))
		{
			id = m_Stacks.Count;
			m_Stacks.Add(frames);
			m_StackIDs[key] = id;
		}
		return id;
	}

	/// <summary>
	/// Allocated with AllocHGlobal once per id and cached in m_NativeStacks, so repeated calls
	/// return the same pointer.
	/// </summary>
	internal unsafe static ElroTia.MemPro.Callstack* GetCallstack(int index)
	{
		lock (m_Lock)
		{
			IntPtr callstack;
			if (!m_NativeStacks.TryGetValue(index, out callstack))
			{
				callstack = Marshal.AllocHGlobal(sizeof(ElroTia.MemPro.Callstack));
				((ElroTia.MemPro.Callstack*)callstack)->m_ID = index;
				m_NativeStacks[index] = callstack;
			}
			return (ElroTia.MemPro.Callstack*)callstack;
		}
	}

	/// <summary>
	/// addresses and symbols are parallel arrays over the visible frames. type_name is null for an
	/// id that has no m_TypeNames entry.
	/// </summary>
	internal static void GetCallstackFrames(int id, out ulong[] addresses, out string[] symbols, out string type_name)
	{
		lock (m_Lock)
		{
			List<ulong> frames = VisibleFrames(id);
			addresses = frames.ToArray();
			symbols = frames.ConvertAll(Symbol).ToArray();
			m_TypeNames.TryGetValue(id, out type_name);
		}
	}

	static List<ulong> VisibleFrames(int id)
	{
		// A frame is tested by its function name without the " (file:line)" suffix; an unresolved
		// frame is tested as its hex text, so a filter such as "0x7FF*" can hide it.
		return new List<ulong>(m_Stacks[id]).FindAll(addr => !Matches(m_Filters, FunctionName(Symbol(addr))));
	}

	/// <summary>
	/// "Function (file:line)" once resolved, else the address in hex.
	/// </summary>
	static string Symbol(ulong addr)
	{
		string symbol;
		return m_Symbols.TryGetValue(addr, out symbol) ? symbol : "0x" + addr.ToString("X");
	}

	/// <summary>
	/// Strips Symbol's suffix: "Foo::Bar (a.cpp:12)" gives "Foo::Bar". A hex address, or a name
	/// without a trailing parenthesis, comes back unchanged, and index &gt; 0 requires some text
	/// before " (".
	/// </summary>
	static string FunctionName(string symbol)
	{
		int index = symbol.LastIndexOf(" (");
		return index > 0 && symbol.EndsWith(")") ? symbol.Substring(0, index) : symbol;
	}

	static bool Matches(List<Regex> filters, string text)
	{
		return filters.Exists(filter => filter.IsMatch(text));
	}

	/// <summary>
	/// The match covers the whole string, ignores case, and treats '*' as any run of characters
	/// (Singleline lets it cross newlines); every other character is literal. "Alloc*" matches
	/// "allocate" but not "MyAlloc".
	/// </summary>
	static Regex Wildcard(string pattern)
	{
		return new Regex("^" + Regex.Escape(pattern).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
	}

	/// <summary>
	/// Takes effect at the next VisibleFrames call. Type names already computed keep the old
	/// filtering until UpdateTypeNames runs again.
	/// </summary>
	internal static void SetCallstackFilters(IEnumerable<string> filters)
	{
		lock (m_Lock)
		{
			m_Filters = new List<string>(filters).ConvertAll(Wildcard);
		}
	}

	/// <summary>
	/// Modules whose m_Lines is already set are not re-read by LoadModules, even though this marks
	/// symbols as not loaded.
	/// </summary>
	internal static void SetSymbolPaths(IEnumerable<string> paths)
	{
		lock (m_Lock)
		{
			m_SymbolPaths = new List<string>(paths);
			m_SymbolFilesLoaded = false;
		}
	}

	/// <summary>
	/// Used only when formatting a symbol. UpdateSymbols skips addresses already in m_Symbols, so
	/// those keep the file path they were formatted with.
	/// </summary>
	internal static void SetSourceFilePaths(IEnumerable<string> paths)
	{
		lock (m_Lock)
		{
			m_SourcePaths = new List<string>(paths);
		}
	}

	/// <summary>
	/// A module's symbol file is its name with .sym, looked for on the symbol paths, then beside the module.
	/// </summary>
	static string FindSymbolFile(ModuleData module)
	{
		string name = Path.GetFileNameWithoutExtension(module.m_Path) + ".sym";
		foreach (string dir in m_SymbolPaths)
		{
			string file = Path.Combine(dir, name);
			if (File.Exists(file))
			{
				return file;
			}
		}
		// ChangeExtension keeps the module's directory, so "bin/app.exe" looks for "bin/app.sym".
		string beside = Path.ChangeExtension(module.m_Path, ".sym");
		return File.Exists(beside) ? beside : null;
	}

	/// <summary>
	/// A symbol file is plain text, a function a line: its hex offset from the module base, its name, and
	/// its source file and line where known. Lines starting with '#' are comments.
	/// </summary>
	static void LoadSymbols(ModuleData module, string file)
	{
		string text = File.ReadAllText(file);
		List<SymbolLine> lines = new List<SymbolLine>();
		foreach (string line in text.Split('\n'))
		{
			// Splitting on space, tab and CR with empty entries removed copes with CRLF files and
			// runs of whitespace. A name or path that contains a space splits into extra fields.
			string[] fields = line.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
			if (fields.Length == 0 || fields[0][0] == '#')
			{
				continue;
			}
			SymbolLine symbol = new SymbolLine();
			// The offset is bare hex, with no "0x" prefix. A malformed line, or a line with only
			// one field, throws; LoadModules catches that and reports the whole file as
			// unreadable.
			symbol.m_Offset = ulong.Parse(fields[0], NumberStyles.HexNumber);
			symbol.m_Function = fields[1];
			// File and line are taken only when both are present; a line with exactly three fields
			// keeps just the function.
			if (fields.Length > 3)
			{
				symbol.m_File = fields[2];
				symbol.m_Line = int.Parse(fields[3]);
			}
			lines.Add(symbol);
		}
		lines.Sort((a, b) => a.m_Offset.CompareTo(b.m_Offset));
		module.m_Lines = lines.ToArray();
		// The text is kept for embedding in a saved session and for GetSymbolFileFilesSizes.
		module.m_SymbolText = text;
		module.m_SymbolFile = file;
	}

	static void LoadModules(ref string error)
	{
		for (int i = 0; i < m_Modules.Count; ++i)
		{
			// Symbol loading reports progress from 0 to 49; UpdateSymbols uses 50 to 99 for
			// resolving frames.
			m_Progress = 50 * i / m_Modules.Count;
			ModuleData module = m_Modules[i];
			if (module.m_Lines != null)
			{
				continue;
			}
			// A file remembered from an earlier load or from an unpacked session is retried before
			// the search paths.
			string file = module.m_SymbolFile != null ? module.m_SymbolFile : FindSymbolFile(module);
			if (file == null)
			{
				error += "No symbol file found for " + module.m_Path + "\n";
				continue;
			}
			try
			{
				LoadSymbols(module, file);
				Log("Loaded symbols " + file);
			}
			catch (Exception)
			{
				error += "Failed to read the symbol file " + file + "\n";
			}
		}
		// Set even when some modules failed, so it means a load pass has run, not that every
		// module has symbols.
		m_SymbolFilesLoaded = true;
	}

	internal static void LoadSymbolFiles(ref string error)
	{
		try
		{
			lock (m_Lock)
			{
				LoadModules(ref error);
			}
		}
		finally
		{
			m_Finished = true;
		}
	}

	internal static void UpdateSymbols(ref string error)
	{
		try
		{
			lock (m_Lock)
			{
				LoadModules(ref error);
				for (int i = 0; i < m_Stacks.Count; ++i)
				{
					m_Progress = 50 + 50 * i / m_Stacks.Count;
					foreach (ulong addr in m_Stacks[i])
					{
						// Only addresses not yet resolved are looked up. A null result stays
						// absent, so a later pass with more symbol files can still fill it.
						string symbol = m_Symbols.ContainsKey(addr) ? null : Resolve(addr);
						if (symbol != null)
						{
							m_Symbols[addr] = symbol;
						}
					}
				}
			}
		}
		finally
		{
			m_Finished = true;
		}
	}

	static string Resolve(ulong addr)
	{
		// The first module with symbols whose [base, base + size) contains the address decides. An
		// address before that module's first symbol returns null without trying other modules.
		foreach (ModuleData module in m_Modules)
		{
			if (module.m_Lines == null || addr < module.m_Base || addr >= module.m_Base + module.m_Size)
			{
				continue;
			}
			// The function is the last one starting at or before the address.
			int found = -1;
			for (int low = 0, high = module.m_Lines.Length - 1; low <= high; )
			{
				int mid = (low + high) / 2;
				if (module.m_Lines[mid].m_Offset <= addr - module.m_Base)
				{
					found = mid;
					low = mid + 1;
				}
				else
				{
					high = mid - 1;
				}
			}
			if (found == -1)
			{
				return null;
			}
			SymbolLine line = module.m_Lines[found];
			return line.m_File == null ? line.m_Function : line.m_Function + " (" + SourceFile(line.m_File) + ":" + line.m_Line + ")";
		}
		return null;
	}

	static string SourceFile(string file)
	{
		// The first source path holding the relative file wins; otherwise the path stays as
		// written in the symbol file.
		foreach (string dir in m_SourcePaths)
		{
			string path = Path.Combine(dir, file);
			if (File.Exists(path))
			{
				return path;
			}
		}
		return file;
	}

	internal static bool AreSymbolFilesLoaded()
	{
		return m_SymbolFilesLoaded;
	}

	internal static int GetLoadedSymbolFileCount()
	{
		lock (m_Lock)
		{
			return m_Modules.FindAll(m => m.m_Lines != null).Count;
		}
	}

	internal static ulong GetSymbolFileFilesSizes()
	{
		lock (m_Lock)
		{
			ulong size = 0;
			foreach (ModuleData module in m_Modules)
			{
				// Counts the UTF-8 bytes of the kept text, the same payload WriteSymbols embeds,
				// without BinaryWriter's length prefixes.
				size += module.m_SymbolText != null ? (ulong)Encoding.UTF8.GetByteCount(module.m_SymbolText) : 0;
			}
			return size;
		}
	}

	/// <summary>
	/// The rule: an allocation's type is the class of its allocating frame (frame 0 once the
	/// callstack filters have dropped the allocator's own frames), the function's name up to its last "::"
	/// (Node for Node::Node); a frame with no class or no symbol gives "Unknown".
	/// </summary>
	internal static void UpdateTypeNames()
	{
		try
		{
			lock (m_Lock)
			{
				for (int id = 0; id < m_Stacks.Count; ++id)
				{
					m_Progress = 100 * id / m_Stacks.Count;
					List<ulong> frames = VisibleFrames(id);
					// An empty visible stack gives "" and so "Unknown".
					string function = frames.Count != 0 ? FunctionName(Symbol(frames[0])) : "";
					// index > 0 excludes a leading "::" such as "::operator new". "Foo::Bar::Baz"
					// gives "Foo::Bar".
					int index = function.LastIndexOf("::");
					m_TypeNames[id] = index > 0 ? function.Substring(0, index) : "Unknown";
				}
			}
		}
		finally
		{
			m_Finished = true;
		}
	}

	#endregion

	#region Sessions

	internal static ReadResult GetLastReadResult()
	{
		return m_ReadResult;
	}

	static void WriteSection(BinaryWriter writer, Action<BinaryWriter> write)
	{
		// The section is serialised into memory first so its length can lead its bytes. GetBuffer
		// may be longer than the content, so only section.Length bytes are copied.
		MemoryStream section = new MemoryStream();
		write(new BinaryWriter(section));
		writer.Write((int)section.Length);
		writer.Write(section.GetBuffer(), 0, (int)section.Length);
	}

	/// <summary>
	/// A truncated file throws instead of yielding a short section. The returned reader does not
	/// depend on the outer stream, which ReadMemProFile closes before parsing.
	/// </summary>
	static BinaryReader ReadSection(BinaryReader reader)
	{
		int length = reader.ReadInt32();
		byte[] section = reader.ReadBytes(length);
		if (section.Length != length)
		{
			throw new EndOfStreamException();
		}
		return new BinaryReader(new MemoryStream(section));
	}

	/// <summary>
	/// A .mempro file: a header, then sections each led by its length: symbols (modules, their symbol files
	/// when embedded, resolved frames, type names), the session (callstacks, snapshots with their memory
	/// capture when embedded, the graph interval and its samples, heap stats), and the allocs file when embedded.
	/// </summary>
	internal static bool WriteSession(string path, bool embed_allocs, bool embed_pdbs, bool embed_memory_capture)
	{
		try
		{
			lock (m_Lock)
			{
				using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
				{
					// The header fields must stay in exactly the order ReadMemProFile reads them.
					writer.Write(FileMagic);
					writer.Write(FileVersion);
					// The pointer width of the writing process; a reader with a different
					// IntPtr.Size refuses the file.
					writer.Write(IntPtr.Size);
					writer.Write(m_TicksPerSecond);
					writer.Write(m_StartTime);
					writer.Write(m_CurTime);
					writer.Write(m_PageSize);
					writer.Write(m_PointerSize);
					writer.Write(m_Shutdown);
					writer.Write(m_HasPageData);
					WriteSection(writer, w => WriteSymbols(w, embed_pdbs));
					WriteSection(writer, w => WriteSnapshots(w, embed_memory_capture));
					bool embed = embed_allocs && m_AllocsSource != null && File.Exists(m_AllocsSource);
					// The flag is written either way, so the reader knows whether an allocs
					// section follows.
					writer.Write(embed);
					if (embed)
					{
						byte[] allocs = File.ReadAllBytes(m_AllocsSource);
						WriteSection(writer, w => w.Write(allocs));
					}
				}
			}
			return true;
		}
		catch (Exception error)
		{
			Log("Failed to write " + path + ": " + error.Message);
			return false;
		}
		finally
		{
			m_Finished = true;
		}
	}

	static void WriteSymbols(BinaryWriter writer, bool embed_pdbs)
	{
		writer.Write(m_Modules.Count);
		foreach (ModuleData module in m_Modules)
		{
			writer.Write(module.m_Path);
			writer.Write(module.m_Base);
			writer.Write(module.m_Size);
			// Without embedding, only path, base and size are saved, and the reader must find the
			// symbol files again. Resolved symbols and type names are always saved, so names
			// display without the files.
			writer.Write(embed_pdbs && module.m_SymbolText != null);
			if (embed_pdbs && module.m_SymbolText != null)
			{
				writer.Write(module.m_SymbolText);
			}
		}
		writer.Write(m_Symbols.Count);
		foreach (KeyValuePair<ulong, string> symbol in m_Symbols)
		{
			writer.Write(symbol.Key);
			writer.Write(symbol.Value);
		}
		writer.Write(m_TypeNames.Count);
		foreach (KeyValuePair<int, string> type_name in m_TypeNames)
		{
			writer.Write(type_name.Key);
			writer.Write(type_name.Value);
		}
	}

	static void ReadSymbols(BinaryReader reader)
	{
		int module_count = reader.ReadInt32();
		bool all_loaded = true;
		for (int i = 0; i < module_count; ++i)
		{
			// C# evaluates arguments left to right, so path, base and size are read in the order
			// WriteSymbols wrote them.
			ModuleData module = AddModule(reader.ReadString(), reader.ReadUInt64(), reader.ReadUInt64());
			if (reader.ReadBoolean())
			{
				// Embedded symbol files are unpacked to the local folder, and read from there.
				string file = Path.Combine(LocalFolder(), "Symbols", Path.GetFileNameWithoutExtension(module.m_Path) + ".sym");
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, reader.ReadString());
				LoadSymbols(module, file);
			}
			// True only if every module has lines after this read, either from embedded text or
			// from an earlier load; the result overrides the false that AddModule sets.
			all_loaded &= module.m_Lines != null;
		}
		int symbol_count = reader.ReadInt32();
		for (int i = 0; i < symbol_count; ++i)
		{
			m_Symbols[reader.ReadUInt64()] = reader.ReadString();
		}
		int type_count = reader.ReadInt32();
		for (int i = 0; i < type_count; ++i)
		{
			m_TypeNames[reader.ReadInt32()] = reader.ReadString();
		}
		m_SymbolFilesLoaded = all_loaded;
	}

	static void WriteSnapshots(BinaryWriter writer, bool embed_memory_capture)
	{
		// Stacks are written in id order, so ReadSnapshots rebuilds the same ids through
		// AddCallstack.
		writer.Write(m_Stacks.Count);
		foreach (ulong[] frames in m_Stacks)
		{
			writer.Write(frames.Length);
			Array.ForEach(frames, writer.Write);
		}
		writer.Write(m_Snapshots.Count);
		foreach (IntPtr snapshot in m_Snapshots)
		{
			// The leading Int32 of the native snapshot is the key into m_SnapshotData.
			SnapshotData data = m_SnapshotData[Marshal.ReadInt32(snapshot)];
			writer.Write(data.m_Name);
			writer.Write(data.m_Time);
			writer.Write(data.m_Shutdown);
			writer.Write(data.m_Allocs.Count);
			foreach (Alloc alloc in data.m_Allocs)
			{
				writer.Write(alloc.Addr);
				writer.Write(alloc.Size);
				writer.Write(alloc.StackID);
				writer.Write(alloc.Time);
			}
			writer.Write(data.m_Pages.Count);
			foreach (Event page in data.m_Pages.Values)
			{
				writer.Write(page.m_Addr);
				// For a page entry, m_StackID holds the page state, which GetPages casts to
				// PageState.
				writer.Write(page.m_StackID);
				writer.Write(page.m_Type);
				writer.Write(page.m_Protection);
			}
			Capture capture = embed_memory_capture ? data.m_Capture : null;
			writer.Write(capture != null);
			if (capture != null)
			{
				writer.Write(capture.m_Roots.Count);
				capture.m_Roots.ForEach(writer.Write);
				writer.Write(capture.m_Blocks.Count);
				foreach (KeyValuePair<ulong, byte[]> block in capture.m_Blocks)
				{
					writer.Write(block.Key);
					writer.Write(block.Value.Length);
					writer.Write(block.Value);
				}
			}
		}
		writer.Write(m_GraphUpdateInterval);
		writer.Write(m_GraphSamples.Count);
		foreach (ulong[] sample in m_GraphSamples)
		{
			// No per-sample count is written, and ReadSnapshots reads exactly three values per
			// sample.
			Array.ForEach(sample, writer.Write);
		}
		writer.Write(m_VMemStats.Count);
		foreach (VMemStats stats in m_VMemStats)
		{
			writer.Write(stats.m_Time);
			// Every heap kind is written as two ints and then four stats. Internal, page and large
			// heaps write zeros for the ints, FSA heaps write their size and 0, and coalesce heaps
			// write their minimum and maximum size.
			WriteHeaps(writer, Array.ConvertAll(stats.m_InternalHeaps, h => new KeyValuePair<int[], Stats>(new int[2], h.m_Stats)));
			WriteHeaps(writer, Array.ConvertAll(stats.m_PageHeaps, h => new KeyValuePair<int[], Stats>(new int[2], h.m_Stats)));
			WriteHeaps(writer, Array.ConvertAll(stats.m_FSAHeaps, h => new KeyValuePair<int[], Stats>(new int[] { h.m_Size, 0 }, h.m_Stats)));
			WriteHeaps(writer, Array.ConvertAll(stats.m_CoalesceHeaps, h => new KeyValuePair<int[], Stats>(new int[] { h.m_MinSize, h.m_MaxSize }, h.m_Stats)));
			WriteHeaps(writer, Array.ConvertAll(stats.m_LargeHeaps, h => new KeyValuePair<int[], Stats>(new int[2], h.m_Stats)));
		}
	}

	static void WriteHeaps(BinaryWriter writer, KeyValuePair<int[], Stats>[] heaps)
	{
		writer.Write(heaps.Length);
		foreach (KeyValuePair<int[], Stats> heap in heaps)
		{
			writer.Write(heap.Key[0]);
			writer.Write(heap.Key[1]);
			writer.Write(heap.Value.m_Used);
			writer.Write(heap.Value.m_Unused);
			writer.Write(heap.Value.m_Overhead);
			writer.Write(heap.Value.m_Reserved);
		}
	}

	static void ReadSnapshots(BinaryReader reader)
	{
		int stack_count = reader.ReadInt32();
		for (int i = 0; i < stack_count; ++i)
		{
			ulong[] frames = new ulong[CheckedCount(reader.ReadInt32())];
			for (int frame = 0; frame < frames.Length; ++frame)
			{
				frames[frame] = reader.ReadUInt64();
			}
			AddCallstack(frames);
		}
		int snapshot_count = reader.ReadInt32();
		for (int i = 0; i < snapshot_count; ++i)
		{
			CheckCancelled();
			m_Progress = 100 * i / snapshot_count;
			SnapshotData data = new SnapshotData();
			data.m_Name = reader.ReadString();
			data.m_Time = reader.ReadInt64();
			data.m_Shutdown = reader.ReadBoolean();
			data.m_Allocs = new List<Alloc>();
			for (int count = CheckedCount(reader.ReadInt32()); count > 0; --count)
			{
				data.m_Allocs.Add(new Alloc(reader.ReadUInt64(), reader.ReadUInt64(), reader.ReadInt32(), reader.ReadInt64()));
			}
			data.m_Pages = new SortedDictionary<ulong, Event>();
			for (int count = CheckedCount(reader.ReadInt32()); count > 0; --count)
			{
				Event page = new Event();
				page.m_Kind = MsgPages;
				page.m_Addr = reader.ReadUInt64();
				// The page size is not stored per page, so each page takes the session's page size
				// read from the header.
				page.m_Size = (ulong)m_PageSize;
				page.m_StackID = reader.ReadInt32();
				page.m_Type = reader.ReadInt32();
				page.m_Protection = reader.ReadUInt32();
				data.m_Pages[page.m_Addr] = page;
			}
			if (reader.ReadBoolean())
			{
				data.m_Capture = ReadCapture(reader);
			}
			AddSnapshot(data);
		}
		// The samples are one recorded interval apart, whatever the settings' interval is now.
		m_GraphUpdateInterval = reader.ReadInt32();
		int sample_count = reader.ReadInt32();
		for (int i = 0; i < sample_count; ++i)
		{
			m_GraphSamples.Add(new ulong[] { reader.ReadUInt64(), reader.ReadUInt64(), reader.ReadUInt64() });
		}
		int stats_count = reader.ReadInt32();
		for (int i = 0; i < stats_count; ++i)
		{
			// The time argument is read before ReadVMemStats runs, which matches the
			// time-then-heaps order written.
			m_VMemStats.Add(ReadVMemStats(reader, reader.ReadInt64()));
		}
	}

	/// <summary>
	/// Read: a .mempro session, or a .mempro_dump replayed as if the program sent it again.
	/// </summary>
	internal static void ReadSession(string path)
	{
		m_ReadResult = ReadResult.Ok;
		try
		{
			// Clearing first makes every read start from an empty engine; the extension test
			// ignores case.
			Clear();
			m_ReadResult = path.ToLower().EndsWith(".mempro_dump") ? ReplayDump(path) : ReadMemProFile(path);
		}
		catch (OperationCanceledException)
		{
			m_ReadResult = ReadResult.Cancelled;
		}
		catch (Exception error)
		{
			DebugLog(error.ToString());
			m_ReadResult = ReadResult.FailedToOpenFile;
		}
		finally
		{
			// m_Unpacking is reset in every outcome. Clearing again after a failure leaves no
			// half-loaded session behind.
			m_Unpacking = false;
			if (m_ReadResult != ReadResult.Ok)
			{
				Clear();
			}
			m_Finished = true;
		}
	}

	static ReadResult ReadMemProFile(string path)
	{
		BinaryReader symbols, snapshots, allocs = null;
		// Sections are read into memory and the file is closed before any parsing.
		using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
		{
			if (reader.ReadUInt32() != FileMagic)
			{
				return ReadResult.FailedToOpenFile;
			}
			if (reader.ReadInt32() != FileVersion)
			{
				return ReadResult.BadVersion;
			}
			if (reader.ReadInt32() != IntPtr.Size)
			{
				return ReadResult.FailedBecauseWrongBitness;
			}
			m_TicksPerSecond = reader.ReadInt64();
			m_StartTime = reader.ReadInt64();
			m_CurTime = reader.ReadInt64();
			m_PageSize = reader.ReadInt32();
			m_PointerSize = reader.ReadInt32();
			m_Shutdown = reader.ReadBoolean();
			m_HasPageData = reader.ReadBoolean();
			symbols = ReadSection(reader);
			snapshots = ReadSection(reader);
			if (reader.ReadBoolean())
			{
				allocs = ReadSection(reader);
			}
		}
		lock (m_Lock)
		{
			try
			{
				// Only symbol parse errors map to FailedToReadSymbols. An error in ReadSnapshots
				// reaches ReadSession and becomes FailedToOpenFile.
				ReadSymbols(symbols);
			}
			catch (Exception error)
			{
				DebugLog(error.ToString());
				return ReadResult.FailedToReadSymbols;
			}
			ReadSnapshots(snapshots);
		}
		if (allocs == null)
		{
			return ReadResult.Ok;
		}
		// The embedded allocs file is unpacked to the allocs path and replayed for the session's events.
		string file = m_AllocsFilename != null ? m_AllocsFilename : Path.Combine(LocalFolder(), "MemPro.mempro_dump");
		try
		{
			File.WriteAllBytes(file, allocs.ReadBytes((int)allocs.BaseStream.Length));
		}
		catch (Exception error)
		{
			Log("Failed to unpack the allocs file to " + file + ": " + error.Message);
			return ReadResult.FailedToUnpackAllocs;
		}
		// Tells ReplayDump that the events belong to the saved snapshots, so it adds no
		// end-of-stream snapshot.
		m_Unpacking = true;
		return ReplayDump(file);
	}

	/// <summary>
	/// Plays a recorded stream; unless it is a session's unpacked allocs, it ends with a snapshot of its end.
	/// </summary>
	static ReadResult ReplayDump(string path)
	{
		using (FileStream file = File.OpenRead(path))
		{
			BinaryReader reader = new BinaryReader(file);
			ConnectResult hello = ReadHello(reader);
			if (hello != ConnectResult.Ok)
			{
				// An incompatible version maps to BadVersion; any other handshake failure maps to
				// FailedToUnpackAllocs.
				return hello == ConnectResult.IncompatibleVersion ? ReadResult.BadVersion : ReadResult.FailedToUnpackAllocs;
			}
			try
			{
				// Stops at end of file or when ProcessMessage returns false; progress is the share
				// of bytes consumed.
				while (file.Position < file.Length && ProcessMessage(reader))
				{
					CheckCancelled();
					m_Progress = (int)(100 * file.Position / file.Length);
				}
			}
			catch (OperationCanceledException)
			{
				// Rethrown so that ReadSession reports Cancelled rather than a failed unpack.
				throw;
			}
			catch (Exception error)
			{
				DebugLog(error.ToString());
				return ReadResult.FailedToUnpackAllocs;
			}
		}
		lock (m_Lock)
		{
			// Remembered so that WriteSession can embed this dump.
			m_AllocsSource = path;
			if (!m_Unpacking)
			{
				AddSnapshot(Replay(long.MaxValue, false));
			}
		}
		return ReadResult.Ok;
	}

	#endregion

	internal unsafe static bool ExportFunctionMemoryToCsv(string path)
	{
		try
		{
			lock (m_Lock)
			{
				// Each function counts an allocation once, however often it is on its callstack.
				Dictionary<string, ulong[]> functions = new Dictionary<string, ulong[]>();
				// Only the latest snapshot counts; with no snapshots, only the header row is
				// written.
				List<Alloc> allocs = m_Snapshots.Count != 0 ? m_SnapshotData[Marshal.ReadInt32(m_Snapshots[m_Snapshots.Count - 1])].m_Allocs : new List<Alloc>();
				foreach (Alloc alloc in allocs)
				{
					HashSet<string> counted = new HashSet<string>();
					foreach (ulong addr in VisibleFrames(alloc.StackID))
					{
						string function = FunctionName(Symbol(addr));
						ulong[] figures;
						// An allocation of 100 bytes with visible frames main, Foo, Foo adds 1 and
						// 100 to Foo once, and 1 and 100 to main.
						if (!counted.Add(function))
						{
							continue;
						}
						if (!functions.TryGetValue(function, out figures))
						{
							functions[function] = figures = new ulong[2];
						}
						figures[0] += 1;
						figures[1] += alloc.Size;
					}
				}
				List<KeyValuePair<string, ulong[]>> rows = new List<KeyValuePair<string, ulong[]>>(functions);
				// Sorted by bytes, largest first; ties are ordered by name.
				rows.Sort((a, b) => a.Value[1] != b.Value[1] ? b.Value[1].CompareTo(a.Value[1]) : string.CompareOrdinal(a.Key, b.Key));
				StringBuilder csv = new StringBuilder("Function,Allocations,Bytes\n");
				foreach (KeyValuePair<string, ulong[]> row in rows)
				{
					// A name containing a comma or quote is wrapped in quotes with its inner
					// quotes doubled, so a spreadsheet reads it as one field.
					string name = row.Key.IndexOfAny(new char[] { ',', '"' }) < 0 ? row.Key : "\"" + row.Key.Replace("\"", "\"\"") + "\"";
					csv.Append(name + "," + row.Value[0] + "," + row.Value[1] + "\n");
				}
				File.WriteAllText(path, csv.ToString());
			}
			return true;
		}
		catch (Exception error)
		{
			Log("Failed to write " + path + ": " + error.Message);
			return false;
		}
	}
}
