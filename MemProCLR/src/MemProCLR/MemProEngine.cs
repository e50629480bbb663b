using System;
using System.Collections.Generic;
using MemProCLR.MemProVMemStats;

namespace MemProCLR
{
    /// <summary>
    /// The members of MemPro that MemProCLR.cs does not hold. The engine itself is the class Engine (Engine.cs,
    /// Engine.Session.cs, Engine.Leaks.cs).
    /// </summary>
    public partial class MemPro
    {
        private static void Initialise()
        {
            Engine.Initialise();
        }

        /// <summary>
        /// The folder where the engine unpacks the symbol files embedded in an opened session.
        /// </summary>
        public static void SetUserLocalFolder(string folder)
        {
            Engine.SetUserLocalFolder(folder);
        }

        /// <summary>
        /// The allocs file (.mempro_dump): each connection records the program's stream to it.
        /// </summary>
        public static void SetAllocsFilename(string filename)
        {
            Engine.SetAllocsFilename(filename);
        }

        /// <summary>
        /// Blocks until connected or failed. CancelConnect from another thread ends it with Closed.
        /// </summary>
        public static ConnectResult Connect(string ip, string port)
        {
            return Engine.ConnectToRemote(ip, port);
        }

        public static bool LaunchProcess(string exe, string args, string working_dir)
        {
            return Engine.LaunchProcess(exe, args, working_dir);
        }

        public static void SetSymbolPaths(IEnumerable<string> paths)
        {
            Engine.SetSymbolPaths(paths);
        }

        public static void SetSourceFilePaths(IEnumerable<string> paths)
        {
            Engine.SetSourceFilePaths(paths);
        }

        /// <summary>
        /// Frames whose function matches one of the filters ('*' matches anything) are left out of the
        /// callstacks the views get.
        /// </summary>
        public static void SetCallstackFilters(IEnumerable<string> filters)
        {
            Engine.SetCallstackFilters(filters);
        }

        /// <summary>
        /// Loads the symbol files and resolves every callstack. error lists the modules without symbols,
        /// and stays as it was when all were found.
        /// </summary>
        public static void UpdateSymbols(ref string error)
        {
            Engine.UpdateSymbols(ref error);
        }

        public static void LoadSymbolFiles(ref string error)
        {
            Engine.LoadSymbolFiles(ref error);
        }

        /// <summary>
        /// Opens a .mempro session or replays a .mempro_dump. LastReadResult tells how it went.
        /// </summary>
        public static void Read(string path)
        {
            Engine.ReadSession(path);
        }

        public static bool Write(string path, bool embed_allocs, bool embed_pdbs, bool embed_memory_capture)
        {
            return Engine.WriteSession(path, embed_allocs, embed_pdbs, embed_memory_capture);
        }

        /// <summary>
        /// One row per function of the last snapshot: name, allocation count, bytes.
        /// </summary>
        public static bool ExportFunctionMemoryToCsv(string path)
        {
            return Engine.ExportFunctionMemoryToCsv(path);
        }

        public unsafe static void GetCallstackLeakGraphs(Snapshot snapshot, List<CallstackGraph> graphs, float min_score, IEnumerable<string> filters, LeakFlags flags)
        {
            Engine.GetCallstackLeakGraphs(snapshot.GetNativeSnapshot(), graphs, min_score, filters, flags);
        }

        /// <summary>
        /// Fills the last sample of allocation sizes, keyed by size in steps of 4: counts holds the
        /// live allocations, totals every allocation made.
        /// </summary>
        public static void GetAllocSizesSample(Dictionary<System.UInt64, System.UInt64> counts, Dictionary<System.UInt64, System.UInt64> totals)
        {
            Engine.GetAllocSizesSample(counts, totals);
        }

        /// <summary>
        /// The heap statistics the program reported, index 0 to VMemStatsCount - 1, oldest first.
        /// </summary>
        public static VMemStats GetVMemStats(int index)
        {
            return Engine.GetVMemStats(index);
        }
    }

    public partial class Snapshot
    {
        /// <summary>
        /// Setting the name renames the snapshot.
        /// </summary>
        public unsafe string Name
        {
            get
            {
                return Engine.GetSnapshotData(mp_Snapshot).m_Name;
            }
            set
            {
                Engine.GetSnapshotData(mp_Snapshot).m_Name = value;
            }
        }

        /// <summary>
        /// In ticks of MemPro.TicksPerSecond from the session's start, on the same clock as CurTime and Alloc.Time.
        /// </summary>
        public unsafe long Time
        {
            get
            {
                return Engine.GetSnapshotData(mp_Snapshot).m_Time;
            }
        }

        public unsafe bool ContainsMemorySnapshot
        {
            get
            {
                return Engine.GetSnapshotData(mp_Snapshot).m_Capture != null;
            }
        }

        /// <summary>
        /// The live allocations, grouped by callstack id (MemPro.GetCallstack).
        /// </summary>
        public unsafe Dictionary<int, List<Alloc>> AllocsByCallstack
        {
            get
            {
                return Engine.GetAllocsByCallstack(mp_Snapshot);
            }
        }

        /// <summary>
        /// The reserved and committed pages in address order, each with the allocations on it.
        /// </summary>
        public unsafe List<Page> Pages
        {
            get
            {
                return Engine.GetPages(mp_Snapshot);
            }
        }
    }

    public partial class Callstack
    {
        /// <summary>
        /// Frame 0 is the allocating function. Frames matching the callstack filters are left out.
        /// </summary>
        public unsafe Callstack(ElroTia.MemPro.Callstack* p_callstack)
        {
            Engine.GetCallstackFrames(p_callstack->m_ID, out m_Addresses, out m_Symbols, out mp_TypeName);
        }
    }

    public partial class History
    {
        /// <summary>
        /// The allocations made in the history's address range, oldest first, narrowed to the range
        /// MemPro.SetHistoryRange last set.
        /// </summary>
        public List<Alloc> Allocs
        {
            get
            {
                return Events.FindAll(e => !e.Value).ConvertAll(e => e.Key);
            }
        }

        /// <summary>
        /// The allocations and the frees (true; the freed allocation with the time of the free) in
        /// the order they were recorded, narrowed as Allocs.
        /// </summary>
        public unsafe List<KeyValuePair<Alloc, bool>> Events
        {
            get
            {
                return Engine.GetHistoryEvents(mp_History);
            }
        }
    }
}
