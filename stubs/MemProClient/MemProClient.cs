// Stand-in for the profiled program with MemPro's client library in it: `MemProClient <script> [port]`
// (port 27016 by default) listens on 127.0.0.1, and when MemPro connects plays the script on its own
// simulated heap and sends MemPro what the client library would. At start it writes its module's symbol
// file (MemProClient.sym, beside MemProClient.exe): one line per function of the script.
//
// Wire format, program -> MemPro (little-endian, as BinaryWriter writes; strings length-prefixed UTF-8):
//   hello     uint 0x4F52504D, int version 1, int pointer size, int page size, long ticks per second, long time
//   then messages: byte kind, long time, and the kind's fields:
//   1 module    string path, ulong base, ulong size
//   2 alloc     ulong addr, ulong size, int n, ulong frames[n] (return addresses, the allocating function first)
//   3 free      ulong addr
//   4 pages     ulong addr, ulong size, int state, int type, uint protection (Windows MEM_/PAGE_ values)
//   5 stats     internal, page, fsa, coalesce, large heaps, each: int n, n x (int min size, int max size,
//               ulong used, ulong unused, ulong overhead, ulong reserved)
//   6 time      (the clock moved on)
//   7 snapshot  (the program asks for a snapshot)
//   8 capture   int n, ulong pointers in the globals[n], int m, m x (ulong addr, int length, byte[length])
//   9 close     (controlled close)
// MemPro -> program: byte 1 = send a capture (of the live allocations and globals) now.
//
// Script, a command a line ('#' starts a comment):
//   alloc NAME SIZE F1>F2>F3   allocate, called from F1 through F2 to F3 (the allocating function)
//   free NAME
//   store NAME SLOT TARGET     write TARGET's address (or null) into NAME's pointer SLOT (at SLOT * 8)
//   global SLOT TARGET         write TARGET's address (or null) into global SLOT (0-15)
//   wait MS                    the program's clock moves on MS milliseconds
//   snapshot | close
//   repeat N ... end           the lines between, N times; '#' in a name or SLOT becomes the round number
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MemProClient
{
	public class Client
	{
		const uint Magic = 0x4F52504D;
		const int Version = 1, PointerSize = 8, PageSize = 4096;
		const ulong ModuleBase = 0x400000, ModuleSize = 0x10000, CodeOffset = 0x1000;
		const ulong HeapBase = 0x10000000, RegionSize = 0x10000, LargeSize = 0x8000;
		const int Committed = 0x1000, Reserved = 0x2000, Free = 0x10000, Private = 0x20000, Image = 0x1000000;

		class Block
		{
			public ulong m_Addr, m_Size, m_Rounded;
			public byte[] m_Bytes;
		}

		List<string[]> m_Commands = new List<string[]>();
		Dictionary<string, ulong> m_Functions = new Dictionary<string, ulong>();
		TcpListener m_Listener;
		BinaryWriter m_Writer;
		readonly object m_Lock = new object();
		Stopwatch m_Clock = new Stopwatch();
		long m_Skipped;

		Dictionary<string, Block> m_Blocks = new Dictionary<string, Block>();
		SortedDictionary<ulong, ulong> m_FreeBlocks = new SortedDictionary<ulong, ulong>();
		Dictionary<ulong, int> m_PageUse = new Dictionary<ulong, int>();
		ulong[] m_Globals = new ulong[16];
		ulong m_NextRegion = HeapBase, m_CoalesceReserved, m_LargeReserved;

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: MemProClient <script> [port]");
				return 1;
			}
			Client client = new Client(args[0], args.Length > 1 ? int.Parse(args[1]) : 27016);
			Console.WriteLine("Waiting for MemPro on port " + client.Port);
			client.Run();
			return 0;
		}

		/// <summary>
		/// Reads the script, writes the symbol file and listens (port 0: any free port, see Port).
		/// </summary>
		public Client(string script, int port)
		{
			List<string> symbols = new List<string>();
			symbols.Add("# MemPro symbols of " + ModulePath + ": offset function file line");
			string[] lines = File.ReadAllLines(script);
			for (int i = 0; i < lines.Length; ++i)
			{
				string[] words = lines[i].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0 || words[0].StartsWith("#"))
				{
					continue;
				}
				m_Commands.Add(words);
				foreach (string function in words[0] == "alloc" ? words[3].Split('>') : new string[0])
				{
					if (!m_Functions.ContainsKey(function))
					{
						ulong offset = CodeOffset + 0x10 * (ulong)m_Functions.Count;
						m_Functions[function] = ModuleBase + offset;
						symbols.Add(offset.ToString("x") + " " + function + " " + Path.GetFileName(script) + " " + (i + 1));
					}
				}
			}
			File.WriteAllLines(Path.ChangeExtension(ModulePath, ".sym"), symbols.ToArray());
			m_Listener = new TcpListener(IPAddress.Loopback, port);
			m_Listener.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
		}

		static string ModulePath
		{
			get { return typeof(Client).Assembly.Location; }
		}

		long Now
		{
			get { return m_Clock.ElapsedTicks + m_Skipped; }
		}

		/// <summary>
		/// Serves one connection: plays the script, then keeps the clock going until MemPro disconnects.
		/// </summary>
		public void Run()
		{
			using (TcpClient connection = m_Listener.AcceptTcpClient())
			{
				m_Listener.Stop();
				NetworkStream stream = connection.GetStream();
				Thread commands = new Thread(() => ServeCommands(stream));
				try
				{
					lock (m_Lock)
					{
						m_Writer = new BinaryWriter(new BufferedStream(stream));
						m_Writer.Write(Magic);
						m_Writer.Write(Version);
						m_Writer.Write(PointerSize);
						m_Writer.Write(PageSize);
						m_Writer.Write(Stopwatch.Frequency);
						m_Writer.Write(Now);
						Send(1).Write(ModulePath);
						m_Writer.Write(ModuleBase);
						m_Writer.Write(ModuleSize);
						SendPages(ModuleBase, ModuleSize, Committed, Image);
						SendStats();
					}
					commands.Start();
					if (Play(0, m_Commands.Count, 0))
					{
						// While the script plays, only its waits move the clock on, so its times are the same on every run.
						m_Clock.Start();
						while (commands.IsAlive)
						{
							lock (m_Lock)
							{
								Send(6);
								m_Writer.Flush();
							}
							commands.Join(100);
						}
					}
				}
				catch (IOException)
				{
				}
				commands.Join();
			}
		}

		void ServeCommands(NetworkStream stream)
		{
			try
			{
				while (stream.ReadByte() != -1)
				{
					lock (m_Lock)
					{
						SendCapture();
					}
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Plays commands [start, end); false once it has closed.
		/// </summary>
		bool Play(int start, int end, int round)
		{
			for (int i = start; i < end; ++i)
			{
				string[] words = m_Commands[i];
				if (words[0] == "repeat")
				{
					int close = FindEnd(i);
					for (int r = 1; r <= int.Parse(words[1]); ++r)
					{
						if (!Play(i + 1, close, r))
						{
							return false;
						}
					}
					i = close;
					continue;
				}
				lock (m_Lock)
				{
					string name = words.Length > 1 ? words[1].Replace("#", round.ToString()) : null;
					switch (words[0])
					{
						case "alloc":
							Alloc(name, ulong.Parse(words[2]), words[3].Split('>'));
							break;
						case "free":
							FreeBlock(name);
							break;
						case "store":
							BitConverter.GetBytes(Target(words[3], round)).CopyTo(m_Blocks[name].m_Bytes, PointerSize * int.Parse(words[2].Replace("#", round.ToString())));
							break;
						case "global":
							m_Globals[int.Parse(words[1])] = Target(words[2], round);
							break;
						case "wait":
							m_Skipped += long.Parse(words[1]) * Stopwatch.Frequency / 1000;
							SendStats();
							break;
						case "snapshot":
							SendStats();
							Send(7);
							break;
						case "close":
							SendStats();
							Send(9);
							m_Writer.Flush();
							return false;
						default:
							throw new InvalidDataException("Unknown command " + words[0]);
					}
					m_Writer.Flush();
				}
			}
			return true;
		}

		int FindEnd(int repeat)
		{
			for (int i = repeat + 1, depth = 1; i < m_Commands.Count; ++i)
			{
				depth += m_Commands[i][0] == "repeat" ? 1 : m_Commands[i][0] == "end" ? -1 : 0;
				if (depth == 0)
				{
					return i;
				}
			}
			throw new InvalidDataException("repeat without end");
		}

		ulong Target(string name, int round)
		{
			return name == "null" ? 0 : m_Blocks[name.Replace("#", round.ToString())].m_Addr;
		}

		BinaryWriter Send(byte kind)
		{
			m_Writer.Write(kind);
			m_Writer.Write(Now);
			return m_Writer;
		}

		void SendPages(ulong addr, ulong size, int state, int type)
		{
			Send(4).Write(addr);
			m_Writer.Write(size);
			m_Writer.Write(state);
			m_Writer.Write(type);
			m_Writer.Write(state == Committed ? (type == Image ? 0x20u : 0x04u) : 0x01u);
		}

		/// <summary>
		/// Small blocks come first-fit from 64 KB regions (the coalesce heap), large ones get regions of their
		/// own; a page is committed while an allocation is on it.
		/// </summary>
		void Alloc(string name, ulong size, string[] functions)
		{
			Block block = new Block();
			block.m_Size = size;
			block.m_Rounded = (Math.Max(size, 1) + 15) / 16 * 16;
			block.m_Bytes = new byte[size];
			if (block.m_Rounded >= LargeSize)
			{
				block.m_Addr = Reserve((block.m_Rounded + RegionSize - 1) / RegionSize * RegionSize, ref m_LargeReserved);
			}
			else
			{
				block.m_Addr = FirstFit(block.m_Rounded);
				if (block.m_Addr == 0)
				{
					m_FreeBlocks[Reserve(RegionSize, ref m_CoalesceReserved)] = RegionSize;
					block.m_Addr = FirstFit(block.m_Rounded);
				}
			}
			m_Blocks[name] = block;
			UsePages(block, 1);
			Send(2).Write(block.m_Addr);
			m_Writer.Write(size);
			m_Writer.Write(functions.Length);
			for (int i = functions.Length - 1; i >= 0; --i)
			{
				m_Writer.Write(m_Functions[functions[i]] + 4);
			}
		}

		ulong Reserve(ulong size, ref ulong reserved)
		{
			ulong addr = m_NextRegion;
			m_NextRegion += size;
			reserved += size;
			SendPages(addr, size, Reserved, Private);
			return addr;
		}

		ulong FirstFit(ulong size)
		{
			foreach (KeyValuePair<ulong, ulong> free in m_FreeBlocks)
			{
				if (free.Value >= size)
				{
					m_FreeBlocks.Remove(free.Key);
					if (free.Value > size)
					{
						m_FreeBlocks[free.Key + size] = free.Value - size;
					}
					return free.Key;
				}
			}
			return 0;
		}

		void FreeBlock(string name)
		{
			Block block = m_Blocks[name];
			m_Blocks.Remove(name);
			Send(3).Write(block.m_Addr);
			UsePages(block, -1);
			if (block.m_Rounded >= LargeSize)
			{
				ulong region = (block.m_Rounded + RegionSize - 1) / RegionSize * RegionSize;
				m_LargeReserved -= region;
				SendPages(block.m_Addr, region, Free, Private);
				return;
			}
			ulong addr = block.m_Addr, size = block.m_Rounded, next;
			if (m_FreeBlocks.TryGetValue(addr + size, out next))
			{
				m_FreeBlocks.Remove(addr + size);
				size += next;
			}
			foreach (KeyValuePair<ulong, ulong> before in m_FreeBlocks)
			{
				if (before.Key + before.Value == addr)
				{
					addr = before.Key;
					size += before.Value;
					break;
				}
			}
			m_FreeBlocks[addr] = size;
		}

		void UsePages(Block block, int delta)
		{
			for (ulong page = block.m_Addr / PageSize * PageSize; page < block.m_Addr + block.m_Rounded; page += PageSize)
			{
				int use;
				m_PageUse.TryGetValue(page, out use);
				m_PageUse[page] = use += delta;
				if ((use == 1 && delta > 0) || (use == 0 && block.m_Rounded < LargeSize))
				{
					SendPages(page, PageSize, use == 0 ? Reserved : Committed, Private);
				}
			}
		}

		void SendStats()
		{
			ulong used = 0, overhead = 0, large_used = 0;
			foreach (Block block in m_Blocks.Values)
			{
				if (block.m_Rounded >= LargeSize)
				{
					large_used += block.m_Size;
				}
				else
				{
					used += block.m_Size;
					overhead += block.m_Rounded - block.m_Size;
				}
			}
			Send(5).Write(0);
			m_Writer.Write(0);
			m_Writer.Write(0);
			WriteHeap(0, (int)LargeSize, used, m_CoalesceReserved - used - overhead, overhead, m_CoalesceReserved);
			WriteHeap(0, 0, large_used, 0, m_LargeReserved - large_used, m_LargeReserved);
		}

		void WriteHeap(int min_size, int max_size, ulong used, ulong unused, ulong overhead, ulong reserved)
		{
			m_Writer.Write(1);
			m_Writer.Write(min_size);
			m_Writer.Write(max_size);
			m_Writer.Write(used);
			m_Writer.Write(unused);
			m_Writer.Write(overhead);
			m_Writer.Write(reserved);
		}

		void SendCapture()
		{
			List<ulong> roots = new List<ulong>(Array.FindAll(m_Globals, pointer => pointer != 0));
			Send(8).Write(roots.Count);
			roots.ForEach(m_Writer.Write);
			m_Writer.Write(m_Blocks.Count);
			foreach (Block block in m_Blocks.Values)
			{
				m_Writer.Write(block.m_Addr);
				m_Writer.Write(block.m_Bytes.Length);
				m_Writer.Write(block.m_Bytes);
			}
			m_Writer.Flush();
		}
	}
}
