/*
 * Receives a profiled program's memory events over TCP, keeps each one in an in-memory list with
 * running totals, and rebuilds snapshots from that list on request. ConnectToRemote reads the
 * hello and starts a background reader thread, which calls ProcessMessage once per message. Each
 * message is applied under m_Lock, which also guards the figures the getters read. Every byte read
 * is mirrored to the allocs file through RecordingStream, after a hello rebuilt from the parsed
 * values. A full snapshot waits on m_Lock until the reader thread delivers the captured memory,
 * and long tasks report through m_Progress, m_Finished and m_Cancelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using MemProCLR;
using MemProCLR.MemProVMemStats;

/// <summary>
/// The engine behind MemProCLR.MemPro, under the names MemProCLR.cs and History.cs call (Engine.Native.cs,
/// out of the build, only declares them). This file: the connection, the recorded stream, snapshots, live
/// figures and progress. Engine.Session.cs: symbols, filters, sessions, CSV. Engine.Leaks.cs: memory
/// capture, leaks, pages, history. The wire format is stated at the top of stubs/MemProClient/MemProClient.cs.
/// </summary>
internal partial class Engine
{
	/// <summary>
	/// ReadHello answers CorruptData when the first four bytes differ from this, and WriteHello
	/// writes it first so the allocs file starts the way the stream does.
	/// </summary>
	const uint WireMagic = 0x4F52504D;
	/// <summary>
	/// A mismatch here gives IncompatibleVersion rather than CorruptData.
	/// </summary>
	const int WireVersion = 1;
	/// <summary>
	/// The first byte of every message; ProcessMessage throws InvalidDataException on any other
	/// value, which ends the reader with CorruptData.
	/// </summary>
	const byte MsgModule = 1, MsgAlloc = 2, MsgFree = 3, MsgPages = 4, MsgStats = 5, MsgTime = 6, MsgSnapshot = 7, MsgCapture = 8, MsgClose = 9;
	/// <summary>
	/// The only byte the engine sends; the program answers it with a MsgCapture message.
	/// </summary>
	const byte RequestCapture = 1;

	/// <summary>
	/// An alloc, a free or a page-state change of the program, as received (m_Kind is the message kind).
	/// For pages m_StackID holds the state.
	/// </summary>
	internal struct Event
	{
		public byte m_Kind;
		/// <summary>
		/// Ticks since the hello's start time, not the program's raw clock.
		/// </summary>
		public long m_Time;
		public ulong m_Addr;
		/// <summary>
		/// For a recorded page event, the length of the whole range; in a page map each entry is
		/// one page and holds the page size.
		/// </summary>
		public ulong m_Size;
		/// <summary>
		/// For allocs, the index AddCallstack returned for the frames.
		/// </summary>
		public int m_StackID;
		public int m_Type;
		public uint m_Protection;
	}

	/// <summary>
	/// The memory of the program at a full snapshot: the pointers in its globals and each allocation's bytes.
	/// </summary>
	internal class Capture
	{
		/// <summary>
		/// Pointer values as read, in the order they were sent.
		/// </summary>
		public List<ulong> m_Roots = new List<ulong>();
		/// <summary>
		/// Keyed by block address; a repeated address keeps the bytes read last.
		/// </summary>
		public Dictionary<ulong, byte[]> m_Blocks = new Dictionary<ulong, byte[]>();
	}

	/// <summary>
	/// The managed side of a native ElroTia.MemPro.Snapshot, kept in m_SnapshotData under its id.
	/// </summary>
	internal class SnapshotData
	{
		public string m_Name;
		public long m_Time;
		public bool m_Shutdown;
		/// <summary>
		/// The live allocations at m_Time, copied out of Replay's dictionary.
		/// </summary>
		public List<Alloc> m_Allocs;
		/// <summary>
		/// One entry per page, keyed by page address.
		/// </summary>
		public SortedDictionary<ulong, Event> m_Pages;
		/// <summary>
		/// Null except for snapshots built from a MsgCapture message.
		/// </summary>
		public Capture m_Capture;
	}

	/// <summary>
	/// Guards the session state. The reader thread holds it for one message at a time, and
	/// MakeSnapshot's Monitor.Wait releases it so that the reader can deliver a capture.
	/// </summary>
	static readonly object m_Lock = new object();

	// Settings, kept from session to session.
	static string m_UserLocalFolder;
	/// <summary>
	/// Null means nothing is recorded.
	/// </summary>
	static string m_AllocsFilename;
	/// <summary>
	/// Both intervals are in milliseconds, turned into ticks by IntervalTicks; their setters clamp
	/// them to at least 1.
	/// </summary>
	static int m_GraphUpdateInterval = 100;
	static int m_AllocSizesInterval = 1000;
	/// <summary>
	/// ConnectToRemote keeps retrying a refused connection only while this process runs.
	/// </summary>
	static Process m_Process;
	/// <summary>
	/// ResetSession leaves this alone, so unique ids never repeat between sessions.
	/// </summary>
	static int m_NextID;

	// The session.
	static List<Event> m_Events;
	static List<ulong[]> m_Stacks;
	static Dictionary<string, int> m_StackIDs;
	/// <summary>
	/// Native callstack blocks; Clear frees each with FreeHGlobal.
	/// </summary>
	static Dictionary<int, IntPtr> m_NativeStacks;
	/// <summary>
	/// Indexed by snapshot index; each block holds a unique id that keys m_SnapshotData.
	/// </summary>
	static List<IntPtr> m_Snapshots;
	static Dictionary<int, SnapshotData> m_SnapshotData;
	/// <summary>
	/// The allocations live now, keyed by address.
	/// </summary>
	static Dictionary<ulong, Alloc> m_Live;
	static SortedDictionary<ulong, Event> m_Pages;
	static ulong m_Allocated;
	/// <summary>
	/// The counts track live allocations per rounded size and go down on a free. The totals only go
	/// up. The sample pair holds copies that AdvanceTime takes for the size graph.
	/// </summary>
	static Dictionary<ulong, ulong> m_SizeCounts, m_SizeTotals, m_SampleCounts, m_SampleTotals;
	static long m_LastSizesSampleTime, m_NextSizesSampleTime, m_NextSampleTime;
	/// <summary>
	/// Each sample holds allocated, reserved and committed bytes, in that order.
	/// </summary>
	static List<ulong[]> m_GraphSamples;
	static List<VMemStats> m_VMemStats;
	/// <summary>
	/// Until a hello arrives, ResetSession's defaults stand in.
	/// </summary>
	static long m_TicksPerSecond, m_StartTime, m_CurTime;
	static int m_PageSize, m_PointerSize;
	/// <summary>
	/// While m_Unpacking is set, ProcessMessage takes no samples, stats or snapshots; it only
	/// applies events.
	/// </summary>
	static bool m_Shutdown, m_Unpacking, m_HasPageData;

	// The connection.
	static TcpClient m_Client;
	static Thread m_ReaderThread;
	static FileStream m_AllocsFile;
	/// <summary>
	/// Volatile because the UI thread and the reader thread each write flags the other reads.
	/// </summary>
	static volatile bool m_Disconnecting, m_ConnectCancelled, m_WantCapture;
	/// <summary>
	/// Written by the reader thread on a capture and returned by MakeSnapshot.
	/// </summary>
	static int m_CaptureIndex;

	// Progress of the current long task.
	static volatile int m_Progress;
	static volatile bool m_Finished, m_Cancelled;

	internal static void Initialise()
	{
		ResetSession();
	}

	/// <summary>
	/// Replaces every collection without freeing native blocks, so Clear frees them before calling
	/// this.
	/// </summary>
	static void ResetSession()
	{
		m_Events = new List<Event>();
		m_Stacks = new List<ulong[]>();
		m_StackIDs = new Dictionary<string, int>();
		m_NativeStacks = new Dictionary<int, IntPtr>();
		m_Snapshots = new List<IntPtr>();
		m_SnapshotData = new Dictionary<int, SnapshotData>();
		m_Live = new Dictionary<ulong, Alloc>();
		m_Pages = new SortedDictionary<ulong, Event>();
		m_Allocated = 0;
		m_SizeCounts = new Dictionary<ulong, ulong>();
		m_SizeTotals = new Dictionary<ulong, ulong>();
		m_SampleCounts = new Dictionary<ulong, ulong>();
		m_SampleTotals = new Dictionary<ulong, ulong>();
		m_LastSizesSampleTime = m_NextSizesSampleTime = m_NextSampleTime = 0;
		m_GraphSamples = new List<ulong[]>();
		m_VMemStats = new List<VMemStats>();
		m_TicksPerSecond = 1000;
		m_StartTime = m_CurTime = 0;
		m_PageSize = 4096;
		// Until the hello states the program's pointer size, this process's own size is used.
		m_PointerSize = IntPtr.Size;
		m_Shutdown = m_Unpacking = m_HasPageData = false;
		ResetSymbols();
		ResetHistory();
	}

	/// <summary>
	/// A fresh engine, with its local folder made.
	/// </summary>
	internal static void Create()
	{
		if (m_UserLocalFolder != null)
		{
			Directory.CreateDirectory(m_UserLocalFolder);
		}
		// A fresh engine starts from an empty session with no connection.
		Clear();
	}

	/// <summary>
	/// Ends the connection and its recording and frees every native snapshot and callstack.
	/// </summary>
	internal static void Destroy()
	{
		Clear();
	}

	/// <summary>
	/// Disconnects and drops the whole session.
	/// </summary>
	internal static void Clear()
	{
		// Disconnect first, so the reader thread has stopped before the collections it writes are
		// replaced.
		Disconnect();
		lock (m_Lock)
		{
			// The native blocks must be freed before ResetSession drops the lists that hold them,
			// or they leak.
			foreach (IntPtr snapshot in m_Snapshots)
			{
				Marshal.FreeHGlobal(snapshot);
			}
			foreach (IntPtr callstack in m_NativeStacks.Values)
			{
				Marshal.FreeHGlobal(callstack);
			}
			ResetSession();
		}
	}

	internal static void SetUserLocalFolder(string folder)
	{
		m_UserLocalFolder = folder;
	}

	internal static void SetAllocsFilename(string filename)
	{
		m_AllocsFilename = filename;
	}

	static void Log(string message)
	{
		// The callback is read once into a local so that it cannot change between the null check
		// and the call.
		LogCallbackDelegate callback = MemPro.LogCallback;
		if (callback != null)
		{
			callback(message + "\n");
		}
	}

	static void DebugLog(string message)
	{
		LogCallbackDelegate callback = MemPro.DebugLogCallback;
		if (callback != null)
		{
			callback(message + "\n");
		}
	}

	#region Connection

	internal static bool LaunchProcess(string exe, string args, string working_dir)
	{
		try
		{
			ProcessStartInfo info = new ProcessStartInfo(exe, args);
			info.WorkingDirectory = working_dir;
			info.UseShellExecute = false;
			// The process is kept so that ConnectToRemote can retry while it starts up, and so
			// TerminateProcess can end it.
			m_Process = Process.Start(info);
			return m_Process != null;
		}
		catch (Exception error)
		{
			Log("Failed to launch " + exe + ": " + error.Message);
			return false;
		}
	}

	/// <summary>
	/// Ends the process LaunchProcess started, if it still runs.
	/// </summary>
	internal static void TerminateProcess()
	{
		try
		{
			// Kill throws InvalidOperationException if the process exits between the check and the
			// call; that case is ignored.
			if (m_Process != null && !m_Process.HasExited)
			{
				m_Process.Kill();
			}
		}
		catch (InvalidOperationException)
		{
		}
		m_Process = null;
	}

	/// <summary>
	/// A port that does not parse gives NoConnection. A failed connection is retried every 100 ms
	/// until it is cancelled, the launched process is gone, or 10 s pass. Then the hello is read
	/// with a 10 s timeout, recording starts, and the reader thread is started.
	/// </summary>
	internal static ConnectResult ConnectToRemote(string ip, string port)
	{
		int port_number;
		if (!int.TryParse(port, out port_number))
		{
			return ConnectResult.NoConnection;
		}
		m_ConnectCancelled = false;
		m_Disconnecting = false;
		Stopwatch waited = Stopwatch.StartNew();
		TcpClient client;
		while (true)
		{
			try
			{
				client = new TcpClient();
			}
			catch (SocketException)
			{
				return ConnectResult.FailedToCreateSocket;
			}
			// Set before Connect so that CancelConnect can close a connection still in progress.
			m_Client = client;
			try
			{
				client.Connect(ip, port_number);
				break;
			}
			catch (Exception)
			{
				client.Close();
				if (m_ConnectCancelled)
				{
					return ConnectResult.Closed;
				}
				// A program just launched may not listen yet: keep trying while it runs, up to 10 s.
				if (m_Process == null || m_Process.HasExited || waited.ElapsedMilliseconds > 10000)
				{
					return ConnectResult.NoConnection;
				}
				Thread.Sleep(100);
			}
		}
		BinaryReader reader;
		try
		{
			// The timeout covers only the hello; it is lifted afterwards because the program may
			// stay silent for a long time.
			client.ReceiveTimeout = 10000;
			RecordingStream stream = new RecordingStream(client.GetStream());
			reader = new BinaryReader(stream);
			ConnectResult result = ReadHello(reader);
			if (result != ConnectResult.Ok)
			{
				client.Close();
				return result;
			}
			client.ReceiveTimeout = 0;
			// The copy is attached only after the hello, because OpenAllocsFile writes its own
			// hello from the parsed values.
			stream.m_Copy = OpenAllocsFile();
		}
		catch (Exception)
		{
			client.Close();
			// Closing the client from CancelConnect makes the read throw, which is reported as
			// Closed rather than as bad data.
			return m_ConnectCancelled ? ConnectResult.Closed : ConnectResult.CorruptData;
		}
		m_ReaderThread = new Thread(ReaderThreadMain);
		// A background thread, so it does not keep the tool's process alive.
		m_ReaderThread.IsBackground = true;
		m_ReaderThread.Start(reader);
		Log("Connected to " + ip + " on port " + port);
		return ConnectResult.Ok;
	}

	/// <summary>
	/// Closes the client only before a reader thread exists, that is, while connecting or reading
	/// the hello; after that, Disconnect ends the connection.
	/// </summary>
	internal static void CancelConnect()
	{
		m_ConnectCancelled = true;
		TcpClient client = m_Client;
		if (client != null && m_ReaderThread == null)
		{
			client.Close();
		}
	}

	/// <summary>
	/// Closes the connection and the allocs file. The session stays.
	/// </summary>
	internal static void Disconnect()
	{
		// Set before the close, so the reader thread does not report the disconnect through
		// OnDisconnected.
		m_Disconnecting = true;
		if (m_Client != null)
		{
			m_Client.Close();
		}
		Thread reader = m_ReaderThread;
		// Joined outside m_Lock because the reader may need the lock to finish its message. A call
		// made on the reader thread itself skips the join.
		if (reader != null && reader != Thread.CurrentThread)
		{
			reader.Join();
		}
		lock (m_Lock)
		{
			if (m_AllocsFile != null)
			{
				m_AllocsFile.Close();
				m_AllocsFile = null;
			}
			m_Client = null;
			m_ReaderThread = null;
		}
	}

	/// <summary>
	/// Reads magic, version, pointer size, page size, ticks per second and start time, in that
	/// order.
	/// </summary>
	static ConnectResult ReadHello(BinaryReader reader)
	{
		if (reader.ReadUInt32() != WireMagic)
		{
			return ConnectResult.CorruptData;
		}
		if (reader.ReadInt32() != WireVersion)
		{
			return ConnectResult.IncompatibleVersion;
		}
		int pointer_size = reader.ReadInt32();
		int page_size = reader.ReadInt32();
		long ticks_per_second = reader.ReadInt64();
		long start_time = reader.ReadInt64();
		// Anything but a 4- or 8-byte pointer, or a non-positive page size or tick rate, counts as
		// corrupt.
		if ((pointer_size != 4 && pointer_size != 8) || page_size <= 0 || ticks_per_second <= 0)
		{
			return ConnectResult.CorruptData;
		}
		lock (m_Lock)
		{
			m_PointerSize = pointer_size;
			m_PageSize = page_size;
			m_TicksPerSecond = ticks_per_second;
			// The program's clock as it was at the hello; the engine's times count from it.
			m_StartTime = start_time;
			m_CurTime = 0;
			// The first graph and size samples fall due one interval after the start.
			m_NextSampleTime = IntervalTicks(m_GraphUpdateInterval);
			m_NextSizesSampleTime = IntervalTicks(m_AllocSizesInterval);
		}
		return ConnectResult.Ok;
	}

	static void WriteHello(BinaryWriter writer)
	{
		writer.Write(WireMagic);
		writer.Write(WireVersion);
		writer.Write(m_PointerSize);
		writer.Write(m_PageSize);
		writer.Write(m_TicksPerSecond);
		writer.Write(m_StartTime);
	}

	static Stream OpenAllocsFile()
	{
		if (m_AllocsFilename == null)
		{
			return null;
		}
		try
		{
			// Create truncates any earlier recording, and FileShare.Read lets others read the file
			// while it grows.
			m_AllocsFile = new FileStream(m_AllocsFilename, FileMode.Create, FileAccess.Write, FileShare.Read);
			BinaryWriter writer = new BinaryWriter(m_AllocsFile);
			WriteHello(writer);
			writer.Flush();
			m_AllocsSource = m_AllocsFilename;
			return m_AllocsFile;
		}
		catch (Exception error)
		{
			Log("Failed to open the allocs file " + m_AllocsFilename + ": " + error.Message);
			// When the file cannot be opened, null is returned and the session goes on unrecorded.
			return null;
		}
	}

	/// <summary>
	/// The connection as read, with every byte read copied to the allocs file.
	/// </summary>
	class RecordingStream : Stream
	{
		Stream m_Source;
		public Stream m_Copy;

		public RecordingStream(Stream source)
		{
			m_Source = source;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Copies exactly the bytes the source returned, from the caller's offset.
			int read = m_Source.Read(buffer, offset, count);
			if (m_Copy != null && read > 0)
			{
				m_Copy.Write(buffer, offset, read);
			}
			return read;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
	}

	static void ReaderThreadMain(object arg)
	{
		BinaryReader reader = (BinaryReader)arg;
		// Stream.Null stands in when there is no recording, so Position and SetLength below need
		// no null check.
		Stream copy = ((RecordingStream)reader.BaseStream).m_Copy ?? Stream.Null;
		// recorded is the copy's length at the end of the last complete message.
		long recorded = copy.Position;
		// A stream that just ends is a lost connection, which MainForm reports under this value.
		ConnectResult result = ConnectResult.FailedToLaunchProcess;
		try
		{
			while (ProcessMessage(reader))
			{
				recorded = copy.Position;
			}
			// Reached only when ProcessMessage returns false on MsgClose.
			result = ConnectResult.ControlledClose;
			recorded = copy.Position;
		}
		catch (InvalidDataException)
		{
			result = ConnectResult.CorruptData;
		}
		catch (OutOfMemoryException)
		{
			// After running out of memory, result stays at the lost-connection value.
			OutOfMemoryCallbackDelegate callback = MemPro.OutOfMemoryCallback;
			if (callback != null)
			{
				callback();
			}
		}
		catch (Exception error)
		{
			// Any other failure, such as the stream ending mid-read, also leaves result as a lost
			// connection.
			DebugLog(error.ToString());
		}
		// A connection closed in the middle of a message leaves its start out of the allocs file.
		copy.SetLength(recorded);
		// Wakes a MakeSnapshot that is waiting for a capture; its loop also rechecks IsAlive every
		// 50 ms.
		lock (m_Lock)
		{
			Monitor.PulseAll(m_Lock);
		}
		if (!m_Disconnecting)
		{
			Log("Disconnected: " + result);
			MemPro.OnDisconnected(result);
		}
	}

	/// <summary>
	/// Reads one message of the program's stream and applies it. Returns false at a controlled close.
	/// </summary>
	static bool ProcessMessage(BinaryReader reader)
	{
		// Read outside the lock, so that waiting for the next message never holds m_Lock.
		byte kind = reader.ReadByte();
		int remote_snapshot = -1;
		lock (m_Lock)
		{
			long time = reader.ReadInt64() - m_StartTime;
			// Runs before the event is applied, so samples that fall due show the state before
			// this message.
			AdvanceTime(time);
			Event e = new Event();
			e.m_Kind = kind;
			e.m_Time = time;
			switch (kind)
			{
				case MsgModule:
					AddModule(reader.ReadString(), reader.ReadUInt64(), reader.ReadUInt64());
					break;
				case MsgAlloc:
					e.m_Addr = reader.ReadUInt64();
					e.m_Size = reader.ReadUInt64();
					// CheckedCount keeps a corrupt frame count from allocating a huge array.
					ulong[] frames = new ulong[CheckedCount(reader.ReadInt32())];
					for (int i = 0; i < frames.Length; ++i)
					{
						frames[i] = reader.ReadUInt64();
					}
					e.m_StackID = AddCallstack(frames);
					AddEvent(e);
					break;
				case MsgFree:
					e.m_Addr = reader.ReadUInt64();
					AddEvent(e);
					break;
				case MsgPages:
					e.m_Addr = reader.ReadUInt64();
					e.m_Size = reader.ReadUInt64();
					e.m_StackID = reader.ReadInt32();
					e.m_Type = reader.ReadInt32();
					e.m_Protection = reader.ReadUInt32();
					AddEvent(e);
					break;
				case MsgStats:
					VMemStats stats = ReadVMemStats(reader, time);
					if (!m_Unpacking)
					{
						m_VMemStats.Add(stats);
					}
					break;
				case MsgTime:
					break;
				case MsgSnapshot:
					if (!m_Unpacking)
					{
						// report is false, so the replay ignores m_Cancelled and leaves m_Progress
						// untouched.
						remote_snapshot = AddSnapshot(Replay(long.MaxValue, false));
					}
					break;
				case MsgCapture:
					Capture capture = ReadCapture(reader);
					if (!m_Unpacking)
					{
						// A full snapshot: the allocations as they are when the memory was read.
						SnapshotData data = Replay(long.MaxValue, false);
						data.m_Capture = capture;
						m_CaptureIndex = AddSnapshot(data);
						m_WantCapture = false;
						// Wakes MakeSnapshot, which sees m_WantCapture cleared and returns
						// m_CaptureIndex.
						Monitor.PulseAll(m_Lock);
					}
					break;
				case MsgClose:
					m_Shutdown = true;
					return false;
				default:
					throw new InvalidDataException("Unknown message " + kind);
			}
		}
		// The notification is made after the lock is released, and only on the reader thread, so
		// other callers of ProcessMessage trigger none.
		if (remote_snapshot != -1 && Thread.CurrentThread == m_ReaderThread)
		{
			MemPro.OnRemoteSnapshot(remote_snapshot);
		}
		return true;
	}

	/// <summary>
	/// Rejects negative counts and any count above 1 &lt;&lt; 24 (16,777,216), throwing
	/// InvalidDataException, which ends the reader with CorruptData.
	/// </summary>
	static int CheckedCount(int count)
	{
		if (count < 0 || count > 1 << 24)
		{
			throw new InvalidDataException("Bad count " + count);
		}
		return count;
	}

	/// <summary>
	/// Reads five heap lists in a fixed order. The first size field keys FSA heaps, both fields key
	/// coalesce heaps, and the other lists ignore them.
	/// </summary>
	static VMemStats ReadVMemStats(BinaryReader reader, long time)
	{
		VMemStats stats = new VMemStats();
		stats.m_Time = time;
		stats.m_InternalHeaps = Array.ConvertAll(ReadHeaps(reader), h => new BasicCoalesceHeapStats { m_Stats = h.Value });
		stats.m_PageHeaps = Array.ConvertAll(ReadHeaps(reader), h => new PageHeapStats { m_Stats = h.Value });
		stats.m_FSAHeaps = Array.ConvertAll(ReadHeaps(reader), h => new FSAHeap { m_Size = h.Key[0], m_Stats = h.Value });
		stats.m_CoalesceHeaps = Array.ConvertAll(ReadHeaps(reader), h => new CoalesceHeapStats { m_MinSize = h.Key[0], m_MaxSize = h.Key[1], m_Stats = h.Value });
		stats.m_LargeHeaps = Array.ConvertAll(ReadHeaps(reader), h => new LargeHeapStats { m_Stats = h.Value });
		return stats;
	}

	static KeyValuePair<int[], Stats>[] ReadHeaps(BinaryReader reader)
	{
		// Each entry is two int sizes followed by used, unused, overhead and reserved bytes as
		// ulongs.
		KeyValuePair<int[], Stats>[] heaps = new KeyValuePair<int[], Stats>[CheckedCount(reader.ReadInt32())];
		for (int i = 0; i < heaps.Length; ++i)
		{
			int[] sizes = new int[] { reader.ReadInt32(), reader.ReadInt32() };
			Stats stats = new Stats();
			stats.m_Used = reader.ReadUInt64();
			stats.m_Unused = reader.ReadUInt64();
			stats.m_Overhead = reader.ReadUInt64();
			stats.m_Reserved = reader.ReadUInt64();
			heaps[i] = new KeyValuePair<int[], Stats>(sizes, stats);
		}
		return heaps;
	}

	/// <summary>
	/// Reads a root count and that many roots, then a block count and that many blocks, each as
	/// address, length and bytes.
	/// </summary>
	static Capture ReadCapture(BinaryReader reader)
	{
		Capture capture = new Capture();
		int root_count = CheckedCount(reader.ReadInt32());
		for (int i = 0; i < root_count; ++i)
		{
			capture.m_Roots.Add(reader.ReadUInt64());
		}
		int block_count = CheckedCount(reader.ReadInt32());
		for (int i = 0; i < block_count; ++i)
		{
			ulong addr = reader.ReadUInt64();
			int length = CheckedCount(reader.ReadInt32());
			capture.m_Blocks[addr] = reader.ReadBytes(length);
		}
		return capture;
	}

	#endregion

	#region Events and live figures

	/// <summary>
	/// Keeps the live figures in step with Apply. An alloc adds its size to m_Allocated and both
	/// size tables. A free that found an allocation subtracts it and lowers only the count. A free
	/// of an unknown address changes nothing.
	/// </summary>
	static void AddEvent(Event e)
	{
		m_Events.Add(e);
		Alloc freed = Apply(e, m_Live, m_Pages);
		if (e.m_Kind == MsgAlloc)
		{
			m_Allocated += e.m_Size;
			CountSize(m_SizeCounts, e.m_Size, true);
			CountSize(m_SizeTotals, e.m_Size, true);
		}
		else if (freed != null)
		{
			m_Allocated -= freed.Size;
			CountSize(m_SizeCounts, freed.Size, false);
		}
		m_HasPageData |= e.m_Kind == MsgPages;
	}

	/// <summary>
	/// Applies an event to a set of live allocations and pages, and returns the allocation a free removed.
	/// </summary>
	static Alloc Apply(Event e, Dictionary<ulong, Alloc> live, SortedDictionary<ulong, Event> pages)
	{
		Alloc freed = null;
		if (e.m_Kind == MsgAlloc)
		{
			live[e.m_Addr] = new Alloc(e.m_Addr, e.m_Size, e.m_StackID, e.m_Time);
		}
		else if (e.m_Kind == MsgFree)
		{
			if (live.TryGetValue(e.m_Addr, out freed))
			{
				live.Remove(e.m_Addr);
			}
		}
		else
		{
			Event page = e;
			page.m_Size = (ulong)m_PageSize;
			for (page.m_Addr = e.m_Addr; page.m_Addr < e.m_Addr + e.m_Size; page.m_Addr += page.m_Size)
			{
				if (e.m_StackID == (int)PageState.PAGE_FREE)
				{
					pages.Remove(page.m_Addr);
				}
				else
				{
					pages[page.m_Addr] = page;
				}
			}
		}
		return freed;
	}

	/// <summary>
	/// Sizes are rounded up to a multiple of 4: 5 becomes 8, 8 stays 8, and 0 stays 0.
	/// </summary>
	static void CountSize(Dictionary<ulong, ulong> counts, ulong size, bool add)
	{
		ulong key = (size + 3) / 4 * 4;
		ulong count;
		counts.TryGetValue(key, out count);
		counts[key] = add ? count + 1 : count - 1;
	}

	static long IntervalTicks(int ms)
	{
		// With 1,000,000 ticks per second, 100 ms gives 100,000 ticks. The result is never below
		// 1, so the loops in AdvanceTime always move forward.
		return Math.Max(1, ms * m_TicksPerSecond / 1000);
	}

	/// <summary>
	/// Takes the graph and allocation-size samples that fall due before the program's clock reaches time.
	/// </summary>
	static void AdvanceTime(long time)
	{
		if (!m_Unpacking)
		{
			if (time >= m_NextSampleTime)
			{
				ulong[] sample = new ulong[] { m_Allocated, GetReservedBytes(), GetCommittedBytes() };
				for (; time >= m_NextSampleTime; m_NextSampleTime += IntervalTicks(m_GraphUpdateInterval))
				{
					m_GraphSamples.Add(sample);
				}
			}
			if (time >= m_NextSizesSampleTime)
			{
				m_SampleCounts = new Dictionary<ulong, ulong>(m_SizeCounts);
				m_SampleTotals = new Dictionary<ulong, ulong>(m_SizeTotals);
				m_LastSizesSampleTime = time;
				m_NextSizesSampleTime = time + IntervalTicks(m_AllocSizesInterval);
			}
		}
		// m_CurTime never goes back, even for an event stamped earlier.
		m_CurTime = Math.Max(m_CurTime, time);
	}

	internal static ulong GetAllocatedBytes()
	{
		return m_Allocated;
	}

	/// <summary>
	/// Reserved bytes: the pages the program reserved or committed.
	/// </summary>
	internal static ulong GetReservedBytes()
	{
		lock (m_Lock)
		{
			return (ulong)m_Pages.Count * (ulong)m_PageSize;
		}
	}

	internal static ulong GetCommittedBytes()
	{
		lock (m_Lock)
		{
			ulong committed = 0;
			// Adds each page's stored size, which Apply sets to the page size.
			foreach (Event page in m_Pages.Values)
			{
				if (page.m_StackID == (int)PageState.PAGE_COMMITTED)
				{
					committed += page.m_Size;
				}
			}
			return committed;
		}
	}

	internal static long GetCurTime()
	{
		return m_CurTime;
	}

	internal static long GetTicksPerSecond()
	{
		return m_TicksPerSecond;
	}

	internal static int GetSysPageSize()
	{
		return m_PageSize;
	}

	internal static bool HasPageData()
	{
		return m_HasPageData;
	}

	internal static bool IsProfiling64BitApp()
	{
		return m_PointerSize == 8;
	}

	internal static int GetGraphUpdateInterval()
	{
		return m_GraphUpdateInterval;
	}

	internal static void SetGraphUpdateInterval(int value)
	{
		m_GraphUpdateInterval = Math.Max(1, value);
	}

	internal static int GetGraphSampleCount()
	{
		lock (m_Lock)
		{
			return m_GraphSamples.Count;
		}
	}

	/// <summary>
	/// The index must be below GetGraphSampleCount.
	/// </summary>
	internal static ulong GetAllocatedGraphSample(int index)
	{
		lock (m_Lock)
		{
			return m_GraphSamples[index][0];
		}
	}

	internal static ulong GetReservedGraphSample(int index)
	{
		lock (m_Lock)
		{
			return m_GraphSamples[index][1];
		}
	}

	internal static ulong GetCommittedGraphSample(int index)
	{
		lock (m_Lock)
		{
			return m_GraphSamples[index][2];
		}
	}

	internal static long GetLastAllocSizesSampleTime()
	{
		return m_LastSizesSampleTime;
	}

	internal static int GetAllocSizesGraphUpdateInterval()
	{
		return m_AllocSizesInterval;
	}

	internal static void SetAllocSizesGraphUpdateInterval(int value)
	{
		m_AllocSizesInterval = Math.Max(1, value);
	}

	/// <summary>
	/// Copies over keys already in the caller's dictionaries without clearing them first.
	/// </summary>
	internal static void GetAllocSizesSample(Dictionary<ulong, ulong> counts, Dictionary<ulong, ulong> totals)
	{
		lock (m_Lock)
		{
			foreach (KeyValuePair<ulong, ulong> count in m_SampleCounts)
			{
				counts[count.Key] = count.Value;
			}
			foreach (KeyValuePair<ulong, ulong> total in m_SampleTotals)
			{
				totals[total.Key] = total.Value;
			}
		}
	}

	internal static int GetVMemStatsCount()
	{
		lock (m_Lock)
		{
			return m_VMemStats.Count;
		}
	}

	internal static VMemStats GetVMemStats(int index)
	{
		lock (m_Lock)
		{
			return m_VMemStats[index];
		}
	}

	#endregion

	#region Snapshots

	/// <summary>
	/// A snapshot at ms milliseconds into the session (-1: now), made by replaying the recorded events.
	/// A full snapshot (capture_memory, now, still connected) asks the program for its memory first.
	/// Returns the new index, or -1 when cancelled.
	/// </summary>
	internal static int MakeSnapshot(int ms, bool capture_memory)
	{
		try
		{
			lock (m_Lock)
			{
				// The request is written under m_Lock, so its answer cannot be handled until
				// Monitor.Wait releases the lock.
				if (capture_memory && ms < 0 && m_ReaderThread != null && m_ReaderThread.IsAlive && SendCaptureRequest())
				{
					while (m_WantCapture && m_ReaderThread.IsAlive && !m_Cancelled)
					{
						Monitor.Wait(m_Lock, 50);
					}
					// When the capture has not arrived but the task was not cancelled, this falls
					// through to a replay without memory.
					if (!m_WantCapture)
					{
						return m_CaptureIndex;
					}
					m_WantCapture = false;
					if (m_Cancelled)
					{
						return -1;
					}
				}
				SnapshotData data = Replay(ms < 0 ? long.MaxValue : ms * m_TicksPerSecond / 1000, true);
				return data == null ? -1 : AddSnapshot(data);
			}
		}
		finally
		{
			m_Finished = true;
		}
	}

	static bool SendCaptureRequest()
	{
		try
		{
			// Set before the write so a reply is expected as soon as the lock is free, and cleared
			// on failure so MakeSnapshot falls back to a replay.
			m_WantCapture = true;
			m_Client.GetStream().WriteByte(RequestCapture);
			return true;
		}
		catch (Exception)
		{
			m_WantCapture = false;
			return false;
		}
	}

	/// <summary>
	/// The live allocations and pages once the events up to time are applied; null when cancelled.
	/// </summary>
	static SnapshotData Replay(long time, bool report)
	{
		Dictionary<ulong, Alloc> live = new Dictionary<ulong, Alloc>();
		SortedDictionary<ulong, Event> pages = new SortedDictionary<ulong, Event>();
		for (int i = 0; ; ++i)
		{
			if (report && (i & 1023) == 0)
			{
				if (m_Cancelled)
				{
					return null;
				}
				m_Progress = (int)(100L * i / Math.Max(1, m_Events.Count));
			}
			if (i == m_Events.Count || m_Events[i].m_Time > time)
			{
				break;
			}
			Apply(m_Events[i], live, pages);
		}
		SnapshotData data = new SnapshotData();
		// Clamped so that a snapshot asked for "now" or beyond carries the latest event time.
		data.m_Time = Math.Min(time, m_CurTime);
		// Only a "now" snapshot taken after MsgClose counts as a shutdown snapshot.
		data.m_Shutdown = m_Shutdown && time == long.MaxValue;
		data.m_Allocs = new List<Alloc>(live.Values);
		data.m_Pages = pages;
		return data;
	}

	/// <summary>
	/// Callers hold m_Lock. The native block gets the next unique id, which keys the managed data.
	/// An unnamed snapshot is numbered by its position, and the return value is the snapshot's
	/// index.
	/// </summary>
	static unsafe int AddSnapshot(SnapshotData data)
	{
		IntPtr snapshot = Marshal.AllocHGlobal(sizeof(ElroTia.MemPro.Snapshot));
		((ElroTia.MemPro.Snapshot*)snapshot)->m_UniqueID = ++m_NextID;
		if (data.m_Name == null)
		{
			data.m_Name = "Snapshot " + (m_Snapshots.Count + 1);
		}
		m_SnapshotData[m_NextID] = data;
		m_Snapshots.Add(snapshot);
		return m_Snapshots.Count - 1;
	}

	internal unsafe static SnapshotData GetSnapshotData(ElroTia.MemPro.Snapshot* snapshot)
	{
		lock (m_Lock)
		{
			// An id with no data throws KeyNotFoundException.
			return m_SnapshotData[snapshot->m_UniqueID];
		}
	}

	internal static int GetSnapshotCount()
	{
		lock (m_Lock)
		{
			return m_Snapshots.Count;
		}
	}

	internal unsafe static ElroTia.MemPro.Snapshot* GetSnapshot(int index)
	{
		lock (m_Lock)
		{
			return (ElroTia.MemPro.Snapshot*)m_Snapshots[index];
		}
	}

	/// <summary>
	/// Whether the snapshot was made once the program had closed, so whatever it still holds it never freed.
	/// </summary>
	internal unsafe static bool IsShutdownSnapshot(ElroTia.MemPro.Snapshot* snapshot)
	{
		return GetSnapshotData(snapshot).m_Shutdown;
	}

	/// <summary>
	/// A new snapshot (added to the list) of the allocations a holds that b does not: with a the later
	/// snapshot, what was allocated in between and is still live.
	/// </summary>
	internal unsafe static ElroTia.MemPro.Snapshot* DiffSnapshots(ElroTia.MemPro.Snapshot* a, ElroTia.MemPro.Snapshot* b)
	{
		lock (m_Lock)
		{
			SnapshotData data_a = m_SnapshotData[a->m_UniqueID];
			SnapshotData data_b = m_SnapshotData[b->m_UniqueID];
			// Matched by address and time, so a block freed and allocated again at the same
			// address counts as new.
			HashSet<KeyValuePair<ulong, long>> in_b = new HashSet<KeyValuePair<ulong, long>>();
			foreach (Alloc alloc in data_b.m_Allocs)
			{
				in_b.Add(new KeyValuePair<ulong, long>(alloc.Addr, alloc.Time));
			}
			SnapshotData diff = new SnapshotData();
			diff.m_Name = data_a.m_Name + " - " + data_b.m_Name;
			diff.m_Time = data_a.m_Time;
			diff.m_Allocs = data_a.m_Allocs.FindAll(alloc => !in_b.Contains(new KeyValuePair<ulong, long>(alloc.Addr, alloc.Time)));
			// The diff shares a's page map rather than copying it.
			diff.m_Pages = data_a.m_Pages;
			return (ElroTia.MemPro.Snapshot*)m_Snapshots[AddSnapshot(diff)];
		}
	}

	#endregion

	#region Progress

	/// <summary>
	/// Called before a long task, so that a cancel left from an earlier task does not stop the new
	/// one.
	/// </summary>
	internal static void ResetProgress()
	{
		m_Progress = 0;
		m_Finished = false;
		m_Cancelled = false;
	}

	internal static void CancelCurrentTask()
	{
		m_Cancelled = true;
	}

	internal static bool IsCurrentTaskCancelled()
	{
		return m_Cancelled;
	}

	internal static bool IsProgressFinished()
	{
		return m_Finished;
	}

	internal static int GetProgress()
	{
		return m_Progress;
	}

	#endregion
}
