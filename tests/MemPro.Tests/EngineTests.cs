/*
 * Drives the shared MemProCLR engine over loopback TCP. EngineSession resets the engine and
 * registers the disconnect and remote-snapshot callbacks. It starts a MemProClient.Client thread
 * that plays a script file, connects to the client's port, and returns once the client has closed
 * or sent its snapshot; Dispose disconnects and joins the thread. EngineTests uses these sessions
 * to check snapshots, diffs, graph and allocation size samples, and cancelling. It also uses
 * FakeProgram with Hello to serve raw bytes for connect failures and for a connection cut
 * mid-message. The engine and its callbacks are static and shared by all tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MemProCLR;
using Xunit;

namespace MemPro.Tests
{
    /// <summary>
    /// A fresh engine connected over loopback to the stand-in client playing a script.
    /// </summary>
    sealed class EngineSession : IDisposable
    {
        /// <summary>
        /// Set by the disconnect callback. The constructor waits on it when wait_for_close is true.
        /// </summary>
        public readonly ManualResetEvent Disconnected = new ManualResetEvent(false);
        /// <summary>
        /// Set by the remote-snapshot callback, which also records RemoteIndex. RemoteIndex stays
        /// -1 if the program sends no snapshot.
        /// </summary>
        public readonly ManualResetEvent RemoteSnapshot = new ManualResetEvent(false);
        /// <summary>
        /// The result passed to the last disconnect callback, such as ControlledClose when the
        /// script closes.
        /// </summary>
        public ConnectResult Reason;
        public int RemoteIndex = -1;
        Thread m_Client;

        /// <summary>
        /// Created once per process and named with the process id. Separate test processes get
        /// separate folders, while all tests in one process share this one.
        /// </summary>
        public static readonly string TempDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MemPro.Tests." + System.Diagnostics.Process.GetCurrentProcess().Id)).FullName;

        public static string Sample(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples", name);
        }

        public static string Script(string text)
        {
            // Every call overwrites the same script.txt, so the returned path holds only the
            // latest script.
            string path = Path.Combine(TempDir, "script.txt");
            File.WriteAllText(path, text);
            return path;
        }

        public static void Reset()
        {
            // Calls Create, points the allocation dump into TempDir, and empties the symbol paths,
            // source paths and filters, so one test's settings do not carry into the next session.
            MemProCLR.MemPro.Create();
            MemProCLR.MemPro.SetAllocsFilename(Path.Combine(TempDir, "MemPro.Tests.mempro_dump"));
            MemProCLR.MemPro.SetSymbolPaths(new string[0]);
            MemProCLR.MemPro.SetSourceFilePaths(new string[0]);
            MemProCLR.MemPro.SetCallstackFilters(new string[0]);
        }

        public EngineSession(string script, bool wait_for_close = true)
        {
            Reset();
            // The callbacks are set before Connect, so a quick client cannot close or send its
            // snapshot before they are in place.
            MemProCLR.MemPro.DisconnectedCallback = result => { Reason = result; Disconnected.Set(); };
            MemProCLR.MemPro.RemoteSnapshotCallback = index => { RemoteIndex = index; RemoteSnapshot.Set(); };
            MemProClient.Client client = new MemProClient.Client(script, 0);
            m_Client = new Thread(client.Run);
            // A background thread cannot keep the test process alive if the client hangs.
            m_Client.IsBackground = true;
            m_Client.Start();
            Assert.Equal(ConnectResult.Ok, MemProCLR.MemPro.Connect("127.0.0.1", client.Port.ToString()));
            // Waits up to 10 seconds for the close, or only for the snapshot. A timeout fails the
            // assertion and throws from the constructor, so a using block never reaches Dispose.
            Assert.True((wait_for_close ? Disconnected : RemoteSnapshot).WaitOne(10000));
        }

        public static int Snapshot(int ms = -1, bool capture = false)
        {
            // Resetting progress makes ProgressFinished speak only for this MakeSnapshot. As the
            // tests use it, ms -1 takes the end of the session and 100 takes 100 ms in. The
            // returned index is what GetSnapshot takes.
            MemProCLR.MemPro.ResetProgress();
            int index = MemProCLR.MemPro.MakeSnapshot(ms, capture);
            Assert.True(MemProCLR.MemPro.ProgressFinished);
            return index;
        }

        public static List<Alloc> Allocs(Snapshot snapshot)
        {
            List<Alloc> allocs = new List<Alloc>();
            // Flattens the per-callstack lists and sorts them by address, so list positions follow
            // memory order.
            foreach (List<Alloc> stack in snapshot.AllocsByCallstack.Values)
            {
                allocs.AddRange(stack);
            }
            allocs.Sort((a, b) => a.Addr.CompareTo(b.Addr));
            return allocs;
        }

        public static ulong Bytes(Snapshot snapshot)
        {
            ulong bytes = 0;
            Allocs(snapshot).ForEach(alloc => bytes += alloc.Size);
            return bytes;
        }

        public void Dispose()
        {
            // Join waits up to 10 seconds and returns without throwing if the client thread is
            // still running.
            MemProCLR.MemPro.Disconnect();
            m_Client.Join(10000);
        }
    }

    public class EngineTests
    {
        /// <summary>
        /// A program on an ephemeral loopback port that sends the given bytes, then waits for MemPro to go.
        /// </summary>
        static int FakeProgram(byte[] bytes)
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // Listening stops once the one connection is accepted.
                    listener.Stop();
                    client.GetStream().Write(bytes, 0, bytes.Length);
                    try
                    {
                        // Keeps the connection open until the engine closes it (ReadByte returns
                        // -1) or the socket fails. The engine therefore sees the bytes and then
                        // silence, not an early close.
                        while (client.GetStream().ReadByte() != -1) { }
                    }
                    catch (IOException) { }
                }
            }) { IsBackground = true }.Start();
            // The listener is already started, so the engine's connect is queued even if this
            // returns before the thread accepts it.
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static byte[] Hello(int version, params byte[] rest)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // BinaryWriter writes little-endian: a 32-bit constant, the version, two ints and two
            // longs, 32 bytes in all. The rest bytes then follow as they are, with no length
            // prefix.
            writer.Write(0x4F52504Du);
            writer.Write(version);
            writer.Write(8);
            writer.Write(4096);
            writer.Write(1000L);
            writer.Write(0L);
            writer.Write(rest);
            return stream.ToArray();
        }

        [Fact]
        public void SnapshotsAndDiffMatchTheScript()
        {
            using (EngineSession session = new EngineSession(EngineSession.Sample("basic.txt")))
            {
                // The script ends with close, which the engine reports as ControlledClose.
                Assert.Equal(ConnectResult.ControlledClose, session.Reason);
                // The program's snapshot: config, node1, node3, buffer and texture.
                Snapshot remote = MemProCLR.MemPro.GetSnapshot(session.RemoteIndex);
                // The remote snapshot holds 44196 bytes.
                Assert.Equal(44196ul, EngineSession.Bytes(remote));
                Assert.False(MemProCLR.MemPro.IsShutdownSnapshot(remote));

                // The snapshot at 100 ms holds 4196 bytes. The final one holds 4 allocations and
                // 40196 bytes and is the shutdown snapshot.
                int early = EngineSession.Snapshot(100);
                Snapshot final = MemProCLR.MemPro.GetSnapshot(EngineSession.Snapshot());
                Assert.True(MemProCLR.MemPro.IsShutdownSnapshot(final));
                Assert.Equal(4, EngineSession.Allocs(final).Count);
                Assert.Equal(40196ul, MemProCLR.MemPro.AllocatedBytes);
                Assert.Equal(4196ul, EngineSession.Bytes(MemProCLR.MemPro.GetSnapshot(early)));

                // The diff keeps what is in final but not in early, 40196 - 4196 = 40000 bytes:
                // the single texture. It is stored as a fourth snapshot after remote, early and
                // final.
                Snapshot diff = MemProCLR.MemPro.DiffSnapshots(final, MemProCLR.MemPro.GetSnapshot(early));
                Assert.Equal(4, MemProCLR.MemPro.SnapshotCount);
                Alloc texture = Assert.Single(EngineSession.Allocs(diff));
                Assert.Equal(40000ul, texture.Size);

                string error = null;
                MemProCLR.MemPro.UpdateSymbols(ref error);
                Assert.Null(error);
                Callstack callstack = MemProCLR.MemPro.GetCallstack(texture.StackID);
                // Frames run innermost first. Each ends in a part in parentheses, which Substring
                // cuts off.
                Assert.Equal(new[] { "Texture::Texture", "LoadTexture", "main" }, Array.ConvertAll(callstack.Symbols, s => s.Substring(0, s.IndexOf(" ("))));
                // The second allocation by address shares its callstack with one other allocation
                // in the final snapshot.
                Assert.Equal(2, final.AllocsByCallstack[EngineSession.Allocs(final)[1].StackID].Count);
            }
        }

        [Fact]
        public void ConnectFailuresGiveTheirResult()
        {
            EngineSession.Reset();
            // Binds a free port and closes it at once, so nothing listens there and Connect gets
            // NoConnection.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            Assert.Equal(ConnectResult.NoConnection, MemProCLR.MemPro.Connect("127.0.0.1", port.ToString()));
            // A hello with version 2 gives IncompatibleVersion. Eight bytes that are not a hello
            // give CorruptData.
            Assert.Equal(ConnectResult.IncompatibleVersion, MemProCLR.MemPro.Connect("127.0.0.1", FakeProgram(Hello(2)).ToString()));
            Assert.Equal(ConnectResult.CorruptData, MemProCLR.MemPro.Connect("127.0.0.1", FakeProgram(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }).ToString()));

            // Garbage after a good hello ends the connection with CorruptData.
            ConnectResult reason = ConnectResult.Ok;
            ManualResetEvent disconnected = new ManualResetEvent(false);
            MemProCLR.MemPro.DisconnectedCallback = result => { reason = result; disconnected.Set(); };
            // Connect still returns Ok after a good hello. The bad bytes that follow are reported
            // later through the callback.
            Assert.Equal(ConnectResult.Ok, MemProCLR.MemPro.Connect("127.0.0.1", FakeProgram(Hello(1, 77, 0, 0, 0, 0, 0, 0, 0, 0)).ToString()));
            Assert.True(disconnected.WaitOne(10000));
            Assert.Equal(ConnectResult.CorruptData, reason);
            MemProCLR.MemPro.Disconnect();
        }

        [Fact]
        public void DisconnectInAHalfReadMessageLeavesASessionThatOpens()
        {
            EngineSession.Reset();
            ManualResetEvent remote = new ManualResetEvent(false);
            MemProCLR.MemPro.RemoteSnapshotCallback = index => remote.Set();
            // A time, a snapshot, and then only the kind byte of the next message.
            byte[] rest = new byte[] { 6, 1, 0, 0, 0, 0, 0, 0, 0, 7, 2, 0, 0, 0, 0, 0, 0, 0, 6 };
            Assert.Equal(ConnectResult.Ok, MemProCLR.MemPro.Connect("127.0.0.1", FakeProgram(Hello(1, rest)).ToString()));
            Assert.True(remote.WaitOne(10000));
            // The short sleep gives the engine time to read the lone trailing byte before
            // Disconnect cuts it off mid-message.
            Thread.Sleep(200);
            MemProCLR.MemPro.Disconnect();
            EngineSession.Snapshot();

            string path = Path.Combine(EngineSession.TempDir, "half_read.mempro");
            // Writing then reading must succeed, and the program's snapshot and the one made after
            // disconnect both survive.
            Assert.True(MemProCLR.MemPro.Write(path, true, false, false));
            MemProCLR.MemPro.ResetProgress();
            MemProCLR.MemPro.Read(path);
            Assert.Equal(ReadResult.Ok, MemProCLR.MemPro.LastReadResult);
            Assert.Equal(2, MemProCLR.MemPro.SnapshotCount);
        }

        [Fact]
        public void GraphAndAllocSizeSamplesFollowTheirIntervals()
        {
            // The intervals are set before the session because samples are taken while data
            // streams in. They are set back at the end.
            MemProCLR.MemPro.GraphUpdateInterval = 500;
            MemProCLR.MemPro.AllocSizesGraphUpdateInterval = 1000;
            string script = EngineSession.Script("alloc a 10 main>A\nwait 1000\nalloc b 10 main>A\nalloc c 100 main>B\nfree a\nwait 1000\nclose\n");
            using (new EngineSession(script))
            {
                Assert.Equal(4, MemProCLR.MemPro.GraphSampleCount);
                // Samples every 500 ms: a's 10 bytes at 0 and 500 ms. At 1000 ms a is freed and b
                // and c added, giving 10 + 100 = 110, which holds at 1500 ms.
                Assert.Equal(new long[] { 10, 10, 110, 110 }, new[] { 0, 1, 2, 3 }.Select(MemProCLR.MemPro.GetAllocatedGraphSample));
                // The module's 64 KB image and one 64 KB heap region, one page of which is committed.
                Assert.Equal(131072, MemProCLR.MemPro.GetReservedGraphSample(0));
                // Committed is the 65536-byte image plus one 4096-byte heap page: 69632.
                Assert.Equal(69632, MemProCLR.MemPro.GetCommittedGraphSample(0));

                Dictionary<ulong, ulong> counts = new Dictionary<ulong, ulong>(), totals = new Dictionary<ulong, ulong>();
                MemProCLR.MemPro.GetAllocSizesSample(counts, totals);
                Assert.Equal(1ul, counts[12]);
                Assert.Equal(1ul, counts[100]);
                Assert.Equal(2ul, totals[12]);
                Assert.True(MemProCLR.MemPro.GetLastAllocSizesSampleTime >= 2 * MemProCLR.MemPro.TicksPerSecond);
            }
            MemProCLR.MemPro.GraphUpdateInterval = 100;
            MemProCLR.MemPro.AllocSizesGraphUpdateInterval = 1000;
        }

        [Fact]
        public void CancelStopsSnapshotAndConnect()
        {
            using (new EngineSession(EngineSession.Sample("basic.txt")))
            {
                int count = MemProCLR.MemPro.SnapshotCount;
                MemProCLR.MemPro.ResetProgress();
                MemProCLR.MemPro.CancelCurrentTask();
                // A cancel set before MakeSnapshot makes it return -1, add no snapshot, and still
                // mark progress finished.
                Assert.Equal(-1, MemProCLR.MemPro.MakeSnapshot(-1, false));
                Assert.True(MemProCLR.MemPro.CurrentTaskCancelled && MemProCLR.MemPro.ProgressFinished);
                Assert.Equal(count, MemProCLR.MemPro.SnapshotCount);
            }

            // A program that never says hello: CancelConnect ends the wait.
            int port = FakeProgram(new byte[0]);
            // Connect blocks this thread waiting for a hello that never comes, so a separate
            // thread cancels it after 300 ms and Connect returns Closed.
            new Thread(() => { Thread.Sleep(300); MemProCLR.MemPro.CancelConnect(); }).Start();
            Assert.Equal(ConnectResult.Closed, MemProCLR.MemPro.Connect("127.0.0.1", port.ToString()));
        }
    }
}
