/*
 * Exposes a native profiling engine to managed code through the static MemPro class, and defines
 * the CallstackGraph result record and a Snapshot handle that wraps a native pointer. Most MemPro
 * members forward straight to Engine and cache nothing, so each property read queries the engine
 * again. The static constructor runs Initialise before any of that forwarding can happen. Callback
 * delegates live in static fields, and OnDisconnected and OnRemoteSnapshot invoke them only when
 * they are set. Snapshots, diffs, histories and callstacks come back as native pointers wrapped in
 * new managed objects on every call.
 */
using System;
using System.Runtime.CompilerServices;

namespace MemProCLR
{
    /// <summary>
    /// Plain record of per-callstack figures with public fields and no logic. Nothing here derives
    /// or checks the scores, counts or sizes, so whoever fills it must keep them consistent.
    /// </summary>
    public class CallstackGraph
    {
        public int m_CallstackID;
        public float m_SuspectLeakConfidence;
        public float m_GradientScore;
        public float m_DecelerationScore;
        public float m_AgeDistributionScore;
        public float m_SizeScore;
        public long m_UnreferencedAllocCount;
        public long m_UnreferencedAllocSize;
        public long m_OutstandingAllocCount;
        public long m_OutstandingMemory;
        public CallstackGraphAlloc[] Allocs;
    }

    public partial class MemPro
    {
        /// <summary>
        /// The runtime runs this once, before the first access to any static member of MemPro, so
        /// Initialise always precedes the Engine calls made through this class.
        /// </summary>
        static MemPro()
        {
            Initialise();
        }

        public static void Create()
        {
            Engine.Create();
        }
        public static void Destroy()
        {
            Engine.Destroy();
        }

        public static void CancelConnect()
        {
            Engine.CancelConnect();
        }

        public static void Disconnect()
        {
            Engine.Disconnect();
        }

        public static MemProCLR.ReadResult LastReadResult
        {
            get
            {
                return Engine.GetLastReadResult();
            }
        }

        public static void Clear()
        {
            Engine.Clear();
        }

        public static int MakeSnapshot(int ms, bool capture_memory)
        {
            return Engine.MakeSnapshot(ms, capture_memory);
        }

        /// <summary>
        /// Passes both native pointers to the engine and wraps the returned pointer in a new
        /// Snapshot. A null argument throws NullReferenceException when GetNativeSnapshot is called
        /// on it.
        /// </summary>
        public unsafe static Snapshot DiffSnapshots(Snapshot p_snapshot_a, Snapshot p_snapshot_b)
        {
            return new Snapshot(Engine.DiffSnapshots(p_snapshot_a.GetNativeSnapshot(), p_snapshot_b.GetNativeSnapshot()));
        }

        public static int SnapshotCount
        {
            get
            {
                return Engine.GetSnapshotCount();
            }
        }

        /// <summary>
        /// Builds a new wrapper on each call. Two calls for the same index give distinct objects
        /// that still compare equal when the engine returns the same pointer.
        /// </summary>
        public  unsafe static Snapshot GetSnapshot(int index)
        {
            return new Snapshot(Engine.GetSnapshot(index));
        }

    public static void TerminateProcess()
        {
            Engine.TerminateProcess();
        }

        public static int SysPageSize
        {
            get
            {
                return Engine.GetSysPageSize();
            }
        }

        public static bool HasPageData
        {
            get
            {
                return Engine.HasPageData();
            }
        }

        public static System.UInt64 AllocatedBytes
        {
            get
            {
                return Engine.GetAllocatedBytes();
            }
        }

        public static System.UInt64 ReservedBytes
        {
            get
            {
                return Engine.GetReservedBytes();
            }
        }

        public static System.UInt64 CommittedBytes
        {
            get
            {
                return Engine.GetCommittedBytes();
            }
        }

        /// <summary>
        /// Wraps the native history that the engine creates for the given address range in a new
        /// managed History.
        /// </summary>
        public static unsafe History GetHistory(UInt64 min_addr, UInt64 max_addr)
        {
            return new History(Engine.CreateHistory(min_addr, max_addr));
        }

        public static long CurTime
        {
            get
            {
                return Engine.GetCurTime();
            }
        }
        public static long TicksPerSecond
        {
            get
            {
                return Engine.GetTicksPerSecond();
            }
        }

        /// <summary>
        /// The setter only stores the delegate in a static field with no locking. Assigning null
        /// clears the handler.
        /// </summary>
        public static MemProCLR.LogCallbackDelegate LogCallback
        {
            get
            {
                return mp_LogCallback;
            }
            set
            {
                MemPro.mp_LogCallback = value;
            }
        }
        public static MemProCLR.OutOfMemoryCallbackDelegate OutOfMemoryCallback
        {
            get
            {
                return mp_OutOfMemoryCallback;
            }
            set
            {
                MemPro.mp_OutOfMemoryCallback = value;
            }
        }

        public static MemProCLR.LogCallbackDelegate DebugLogCallback
{
            get
            {
                return mp_DebugLogCallback;
            }
            set
            {
                MemPro.mp_DebugLogCallback = value;
            }
        }
        public static MemProCLR.DisconnectCallbackDelegate DisconnectedCallback
        {
            get
            {
                return mp_DisconnectedCallback;
            }
            set
            {
                MemPro.mp_DisconnectedCallback = value;
            }
        }
        public static MemProCLR.RemoteSnapshotCallbackDelegate RemoteSnapshotCallback
        {
            get
            {
                return mp_RemoteSnapshotCallback;
            }
            set
            {
                MemPro.mp_RemoteSnapshotCallback = value;
            }
        }

        /// <summary>
        /// Copies the field into a local before the null check. A concurrent set to null between
        /// the check and the call therefore cannot cause a NullReferenceException. With no handler
        /// set, the notification is dropped.
        /// </summary>
        public static void OnDisconnected(MemProCLR.ConnectResult result)
        {
            MemProCLR.DisconnectCallbackDelegate disconnected_callback = MemPro.mp_DisconnectedCallback;
            if (disconnected_callback != null)
            {
                disconnected_callback(result);
            }
        }

        /// <summary>
        /// Uses the same copy-then-check pattern as OnDisconnected and passes the snapshot index
        /// through unchanged.
        /// </summary>
        public static void OnRemoteSnapshot(int index)
        {
            MemProCLR.RemoteSnapshotCallbackDelegate remote_snapshot_callback = MemPro.mp_RemoteSnapshotCallback;
            if (remote_snapshot_callback != null)
            {
                remote_snapshot_callback(index);
            }
        }


        /// <summary>
        /// Wraps the engine's native callstack for stack_id, the same key held by Alloc.StackID and
        /// Page.StackID, in a new Callstack.
        /// </summary>
        public unsafe static Callstack GetCallstack(int stack_id)
        {
            return new Callstack(Engine.GetCallstack(stack_id));
        }

        public static int GraphUpdateInterval
        {
            get
            {
                return Engine.GetGraphUpdateInterval();
            }
            set
            {
                Engine.SetGraphUpdateInterval(value);
            }
        }

        public static int GraphSampleCount
        {
            get
            {
                return Engine.GetGraphSampleCount();
            }
        }

        /// <summary>
        /// Casts the engine's sample to long, so the allocated, reserved and committed series all
        /// reach callers as the same type.
        /// </summary>
        public static long GetAllocatedGraphSample(int index)
        {
            return (long)Engine.GetAllocatedGraphSample(index);
        }

        public static long GetReservedGraphSample(int index)
        {
            return (long)Engine.GetReservedGraphSample(index);
        }

        public static long GetCommittedGraphSample(int index)
        {
            return (long)Engine.GetCommittedGraphSample(index);
        }

        /// <summary>
        /// The progress state lives in the engine. These members only reset it, cancel the current
        /// task or poll it.
        /// </summary>
        public static void ResetProgress()
        {
            Engine.ResetProgress();
        }

        public static void CancelCurrentTask()
        {
            Engine.CancelCurrentTask();
        }

        public static bool CurrentTaskCancelled
        {
            get
            {
                return Engine.IsCurrentTaskCancelled();
            }
        }

        public static bool ProgressFinished
        {
            get
            {
                return Engine.IsProgressFinished();
            }
        }

        public static int Progress
        {
            get
            {
                return Engine.GetProgress();
            }
        }

        public static bool SymbolFilesLoaded
        {
            get
            {
                return Engine.AreSymbolFilesLoaded();
            }
        }
        public static void UpdateTypeNames()
        {
            Engine.UpdateTypeNames();
        }

        public static bool CanGetSessionStats
        {
            get
            {
                return Engine.CanGetSessionStats();
            }
        }

        public static void SetHistoryRange(UInt64 min_addr, UInt64 max_addr)
        {
            Engine.SetHistoryRange(min_addr, max_addr);
        }

        public static int VMemStatsCount
        {
            get
            {
                return Engine.GetVMemStatsCount();
            }
        }

        public static bool Profiling64BitApp
        {
            get
            {
                return Engine.IsProfiling64BitApp();
            }
        }

        public static System.UInt64 GetSymbolFileFilesSizes()
        {
            return Engine.GetSymbolFileFilesSizes();
        }

        public static long GetLastAllocSizesSampleTime
        {
            get
            {
                return Engine.GetLastAllocSizesSampleTime();
            }
        }

        public static int AllocSizesGraphUpdateInterval
        {
            get
            {
                return Engine.GetAllocSizesGraphUpdateInterval();
            }
            set
            {
                Engine.SetAllocSizesGraphUpdateInterval(value);
            }
        }

        public static System.UInt64 GetSnapshotMemoryCaptureSize()
        {
            return Engine.GetSnapshotMemoryCaptureSize();
        }

        public static int LoadedSymbolFileCount
        {
            get
            {
                return Engine.GetLoadedSymbolFileCount();
            }
        }

        /// <summary>
        /// Compares by the wrapped native pointer. A null p_snapshot throws NullReferenceException
        /// on the GetNativeSnapshot call.
        /// </summary>
        public unsafe static bool IsShutdownSnapshot(Snapshot p_snapshot)
        {
            return Engine.IsShutdownSnapshot(p_snapshot.GetNativeSnapshot());
        }

        private static LogCallbackDelegate mp_LogCallback;
        private static LogCallbackDelegate mp_DebugLogCallback;
        private static DisconnectCallbackDelegate mp_DisconnectedCallback;
        private static RemoteSnapshotCallbackDelegate mp_RemoteSnapshotCallback;
        private static OutOfMemoryCallbackDelegate mp_OutOfMemoryCallback;
    }

    public partial class Snapshot
    {
        /// <summary>
        /// Stores the pointer as given, with no check.
        /// </summary>
        public unsafe Snapshot(ElroTia.MemPro.Snapshot* p_snapshot)
        {
            this.mp_Snapshot = p_snapshot;
        }

        /// <summary>
        /// Dereferences the native pointer on every read and casts m_UniqueID to uint.
        /// </summary>
        public unsafe uint UniqueID
        {
            get
            {
                return (uint)this.mp_Snapshot->m_UniqueID;
            }
        }

        public unsafe ElroTia.MemPro.Snapshot* GetNativeSnapshot()
        {
            return this.mp_Snapshot;
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal. Otherwise two wrappers are equal
        /// exactly when they hold the same native pointer, for example two separate GetSnapshot(0)
        /// results.
        /// </summary>
        [SpecialName]
        public unsafe static bool op_Equality(Snapshot p_snapshot1, Snapshot p_snapshot2)
        {
            return p_snapshot1 == null ? p_snapshot2 == null : p_snapshot2 != null && p_snapshot1.mp_Snapshot == p_snapshot2.mp_Snapshot;
        }

        /// <summary>
        /// Agrees with op_Equality for non-null values. A null argument or one of any other type
        /// yields false.
        /// </summary>
        public unsafe override bool Equals(object p_other)
        {
            Snapshot snapshot = p_other as Snapshot;
            return snapshot != null && this.mp_Snapshot == snapshot.mp_Snapshot;
        }

        /// <summary>
        /// The native snapshot this wrapper refers to. Equality, diffing and the shutdown check all
        /// use this pointer alone.
        /// </summary>
        private unsafe ElroTia.MemPro.Snapshot* mp_Snapshot;
    }
}
