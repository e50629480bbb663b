/*
 * Connects the engine to native code and runs the module's load, unload and exit steps. Many
 * members are bodiless externs whose work happens in native code. The methods with bodies are thin
 * adapters: they read a count from the first int of a native object, pass buffers to Deallocate,
 * build strings in allocator storage, or copy pointers while raising a count at offset 8 with an
 * atomic add. LoadModuleChecked increments rw before loading and rolls back through
 * ReleaseOnFailure if loading fails. OnDomainUnload and RunExitCallbacks run the exit callbacks
 * and tear down native state, using shared flags such as ExitFlag, InitState, rv, ry and sb. The
 * lock-scope and Monitor helpers share one state object, checked through ahx and counted by
 * LockDepth.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using d;
using ElroTia;
using ElroTia.MemPro;
using ElroTia.SymLib;
using std;

internal partial class Engine
{
	/// <summary>
	/// Set to 1 by the first OnDomainUnload call through Interlocked.Exchange, so every later call
	/// skips the unload path; ResetExitFlag puts it back to 0. FixedAddressValueType keeps the
	/// static's address fixed for its whole lifetime, so native code can hold a pointer to it.
	/// </summary>
	[FixedAddressValueType]
	internal static int ExitFlag;

	/// <summary>
	/// One of four progress statics. Each has its own Reset method that sets it back to
	/// Progress.NotStarted.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress ProgressPrimary;

	[FixedAddressValueType]
	internal static Progress ProgressSecondary;

	/// <summary>
	/// OnDomainUnload acts only while this is nonzero. ResetInitState returns it to 0, after which
	/// unloading does nothing.
	/// </summary>
	[FixedAddressValueType]
	internal static int InitState;

	/// <summary>
	/// Cleared by ResetShuttingDown.
	/// </summary>
	[FixedAddressValueType]
	internal static bool IsShuttingDown;

	[FixedAddressValueType]
	internal static Progress ProgressTertiary;

	[FixedAddressValueType]
	internal static Progress ProgressQuaternary;

	/// <summary>
	/// End of the app-domain exit list. It holds an encoded value rather than a raw address,
	/// because _initatexit_app_domain copies it from the EncodePointer result.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value that GetManagedState turns back into a handle. A null value means no
	/// state has been stored.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* ManagedStateHandle;

	/// <summary>
	/// Nesting count shared by EnterLockScope and ExitLockScope. ahy is called when an exit brings
	/// it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int LockDepth;

	/// <summary>
	/// Capacity of the app-domain exit list in slots. It is set to 32 to match the 256-byte block
	/// of 8-byte entries.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Start of the app-domain exit list, stored in encoded form. DecodePointer must be applied
	/// before it is used as an address.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Kernel32 call that reverses EncodePointer. Its ReliabilityContract says it will not corrupt
	/// state and always succeeds, so it may be called inside constrained execution regions.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SecurityCritical]
	[ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	public extern unsafe static void* DecodePointer(void* _Ptr);

	/// <summary>
	/// Kernel32 call that encodes a pointer with a process-specific value. Both _initatexit methods
	/// store only the encoded form of their list heads.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	public extern unsafe static void* EncodePointer(void* _Ptr);

	/// <summary>
	/// MethodImplOptions.Unmanaged marks the body as native, and PreserveSig returns the native
	/// result unchanged. IncrementRefCount, AssignSharedPtr, AssignWeakPtr and CompareExchangeInt
	/// all add through this function, passing their own memory order.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static int AtomicAddInt(AtomicInt* atomic, int value, MemoryOrder.Enum memoryOrder);

	/// <summary>
	/// Called by AssignExceptionPtr. SetLastError makes the marshaller save the thread's last Win32
	/// error after the call, and Cdecl means the caller removes the arguments from the stack.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void __ExceptionPtrCopy(void* destination, void* source);

	/// <summary>
	/// Called by DestroyExceptionPtr with the exception_ptr cast to void*.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void __ExceptionPtrDestroy(void* exceptionPtr);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void DeallocateSized(void* pointer, ulong size);

	/// <summary>
	/// DeleteHistory and DeleteWString call this with the byte size of the object being deleted, 48
	/// and 8 respectively.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void delete(void* pointer, ulong size);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void __std_exception_destroy(__std_exception_data* data);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void __std_exception_copy(__std_exception_data* source, __std_exception_data* destination);

	/// <summary>
	/// Every Free…Buffer helper below passes its p argument here and ignores its instance argument.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void Deallocate(void* pointer);

	/// <summary>
	/// AllocateCi, AllocateAv, AllocateAx and AllocateCx all request their storage through this
	/// call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void* Allocate(ulong size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void* AllocateSized(ulong size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void FreeBlockPointer(void* pointer);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static WString* AssignWString(WString* target, WString* source);

	/// <summary>
	/// MarshalAs U1 reads the return value as a single byte. This matches a one-byte native bool
	/// rather than the four-byte Win32 BOOL that bool is marshalled as by default.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern unsafe static bool IsNullChar(char* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern unsafe static bool IsShutdownSnapshot(Snapshot* snapshot);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void CollectSnapshotData(Snapshot* snapshot, ulong address, ci* items, ch* entries);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int GetLoadedSymbolFileCount();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern static bool IsProcessActive();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ulong GetTotalAllocated();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void GetCallstackLeakGraphs(Snapshot* snapshot, CallstackMemory.GraphArray* graph, float threshold, ad* filter, uint flags);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void SetActiveProcess(int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int GetAllocSizesGraphUpdateInterval();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static long GetElapsedTime();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void CopyCg(cg* target, cg* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ulong GetTotalSize();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void ReleaseAd(ad* array);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void FreeAd(ad* array);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern static bool IsProfiling64BitApp();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int GetVMemStatsCount();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void FillVMemStats(int index, VMemStats* stats);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void GetAddressRange(ulong* start, ulong* end);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void SetAddressRange(ulong start, ulong end);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern static bool CanGetSessionStats();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void GetSymbolName(ulong address, WString* name, int* line);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void SetChar(char* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void ClearChar(char* text);

	/// <summary>
	/// U2 carries the char across the native boundary as a 16-bit unsigned value.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U2)]
	internal extern static char ReadCharValue();

	/// <summary>
	/// Both char parameters are marshalled as 16-bit values, the same way as ReadCharValue's
	/// return.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void ReplaceChar(WString* text, [MarshalAs(UnmanagedType.U2)] char oldChar, [MarshalAs(UnmanagedType.U2)] char newChar);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern static bool IsCurrentTaskCancelled();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void CancelCurrentTask();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void ResetProgress();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void UpdateTypeNames();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void GetStringA(WString* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void GetStringB(WString* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern static bool IsProgressFinished();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int GetProgress();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void Clear();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ulong GetValueForIndex(int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ulong GetReservedGraphSample(int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ulong GetAllocatedGraphSample(int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void GetTimings(int index, long* first, long* second, long* third);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int GetGraphSampleCount();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void SetGraphUpdateInterval(int value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int GetGraphUpdateInterval();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern unsafe static bool IsCharMatch(char* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void FillAd(ad* array);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void ClearAd(ad* array);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static Callstack* GetCallstack(int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static long GetTicksPerSecond();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static long GetCurTime();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static History* CreateHistory(ulong start, ulong end);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static WString* GetWString(WString* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ulong GetCommittedBytes();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ulong GetReservedBytes();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ulong GetMemoryPeak();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern static bool HasPageData();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int GetSysPageSize();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void TerminateProcess();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern unsafe static bool InitializeWithPaths(char* first, char* second, char* third);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static Snapshot* CopySnapshot(Snapshot* target, Snapshot* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int TakeSnapshot(int index, [MarshalAs(UnmanagedType.U1)] bool option);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static Snapshot* GetSnapshot(int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static int GetSnapshotCount();

	/// <summary>
	/// Each of the three flags is passed as one byte because of U1, and the result is read back as
	/// one byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal extern unsafe static bool CheckCharFlags(char* text, [MarshalAs(UnmanagedType.U1)] bool first, [MarshalAs(UnmanagedType.U1)] bool second, [MarshalAs(UnmanagedType.U1)] bool third);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static ReadResult GetLastReadResult();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void ProcessCharBuffer(char* buffer);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void Disconnect();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void ClearRecords();

	/// <summary>
	/// Returns the native ConnectResult, the same enum type that RaiseDisconnected converts to the
	/// managed one by number.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static ConnectResult ConnectToRemote(char* host, char* port);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void Destroy();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void Create();

	/// <summary>
	/// The three ConstructWString overloads build a WString in storage the caller provides: from a
	/// char pointer, from another WString, or empty. CreateWStringCopy and CreateWString use the
	/// last two.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static WString* ConstructWString(WString* target, char* text);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void* malloc(ulong size);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static WString* ConstructWString(WString* target, WString* source);

	/// <summary>
	/// Releases a WString's buffer but not the object itself. DeleteWString calls it before
	/// deciding whether to delete the object.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void FreeWStringBuffer(WString* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static WString* ConstructWString(WString* target);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static int GetWStringLength(WString* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void InitFixedSizeAllocator(FixedSizeAllocator* allocator, int count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void ResetFixedSizeAllocator(FixedSizeAllocator* allocator, int count);

	/// <summary>
	/// DestroyCv, DestroyCw and DestroyGrowableAllocator all cast their argument to
	/// FixedSizeAllocator* and call this. Each therefore depends on its type being usable through
	/// that pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void DestroyFixedSizeAllocator(FixedSizeAllocator* allocator);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static FixedSizeAllocator* CreateFixedSizeAllocator(FixedSizeAllocator* allocator, int itemSize, int itemsPerPage, Allocator* baseAllocator);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void ReleaseFixedSizeAllocator(FixedSizeAllocator* allocator, int count);

	/// <summary>
	/// FreeWString passes it the address stored in the first 8 bytes of a WString.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void FreeMemory(void* pointer);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void ReadPageData(Page* page, dh* data);

	/// <summary>
	/// DestructGlobalScope and OnGlobalScopeExit call this to end the run that StartProfiler began.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void StopProfiler();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void StartProfiler();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static WString* AppendWString(WString* target, char* text);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void WritePageData(PageData* pageData, dl* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void* _getFiberPtrId();

	/// <summary>
	/// RunExitCallbacks calls this only when ry is set.
	/// </summary>
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void _cexit();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void Sleep(uint milliseconds);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void abort();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void __security_init_cookie();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe extern static int __FrameUnwindFilter(_EXCEPTION_POINTERS* pointers);

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void** __current_exception_context();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void terminate();

	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal extern unsafe static void** __current_exception();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void _Init_thread_wait(uint timeout);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void _Init_thread_notify();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void _Init_thread_unlock();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal extern static void _Init_thread_lock();

	/// <summary>
	/// Only passes the pointer on untyped. The object is destroyed natively, and its storage is not
	/// freed here.
	/// </summary>
	internal unsafe static void DestroyExceptionPtr(exception_ptr* pointer)
	{
		__ExceptionPtrDestroy((void*)pointer);
	}

	/// <summary>
	/// Copies _Rhs into target natively and returns target, so assignments can chain. SpecialName
	/// flags it as a special member, the way operators are flagged.
	/// </summary>
	[SpecialName]
	internal unsafe static exception_ptr* AssignExceptionPtr(exception_ptr* target, exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy((void*)target, (void*)_Rhs);
		return target;
	}

	internal unsafe static void IncrementRefCount(AtomicRefCount* refCount)
	{
		// Adds one to the count with acquire ordering.
		AtomicAddInt((AtomicInt*)refCount, 1, MemoryOrder.Enum.Acquire);
	}

	/// <summary>
	/// Reinterprets the first four bytes behind value as an int, with no copy or check; a null
	/// value causes an access violation.
	/// </summary>
	internal unsafe static int ReadInt(ac* value)
	{
		return *(int*)value;
	}

	[SpecialName]
	internal unsafe static ai* AssignSharedPtr(ai* target, ai* other)
	{
		// Copies a shared pointer: the control-block address is copied, and its use count at
		// offset 8 is raised by one. A null pointer is copied with no count change.
		long pointer = *(long*)other;
		*(long*)target = pointer;
		if (pointer != 0L)
		{
			// The address is computed as a long, so the 8 is a byte offset, not a count of
			// AtomicInt elements.
			AtomicAddInt((AtomicInt*)(pointer + 8L), 1, MemoryOrder.Enum.Acquire);
		}
		return target;
	}

	[SpecialName]
	internal unsafe static aq* AssignWeakPtr(aq* target, aq* other)
	{
		// Same copy-and-increment as AssignSharedPtr. The count at offset 8 of the control block
		// is raised, and a null pointer is left uncounted.
		long pointer = *(long*)other;
		*(long*)target = pointer;
		if (pointer != 0L)
		{
			AtomicAddInt((AtomicInt*)(pointer + 8L), 1, MemoryOrder.Enum.Acquire);
		}
		return target;
	}

	/// <summary>
	/// target's first int is zeroed before ww runs, so ww sees the cleared field. target is
	/// returned for chaining.
	/// </summary>
	[SpecialName]
	internal unsafe static ar* ResetAndAssign(ar* target, ar* other)
	{
		*(int*)target = 0;
		ww(target, other);
		return target;
	}

	/// <summary>
	/// Adds value atomically under memory_order and returns whatever AtomicAddInt returns; no
	/// comparison takes place.
	/// </summary>
	internal unsafe static int CompareExchangeInt(y* target, int value, MemoryOrder.Enum memory_order)
	{
		return AtomicAddInt((AtomicInt*)target, value, memory_order);
	}

	/// <summary>
	/// Placement new: it allocates nothing and returns _Where, so the object is built in storage
	/// the caller already owns. The size and tag arguments are ignored; the tag type only selects
	/// this overload.
	/// </summary>
	internal unsafe static void* @new(ulong __unnamed000, void* _Where, h.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal unsafe static void* DeleteHistory(History* history, uint flags)
	{
		// Runs the destructor through DestroyHistory first. The 48-byte block is freed only when bit 0 of
		// flags is set, so a caller that owns the storage can destroy without freeing.
		DestroyHistory(history);
		if ((flags & 1U) != 0U)
		{
			delete((void*)history, 48UL);
		}
		// The pointer is returned even when bit 0 freed the block; in that case it may be compared
		// but must not be dereferenced.
		return (void*)history;
	}

	/// <summary>
	/// Reads the first int at instance, like ReadInt.
	/// </summary>
	internal unsafe static int ReadCaAsInt(ca* instance)
	{
		return *(int*)instance;
	}

	/// <summary>
	/// The NoOp… methods have empty bodies, so calling them has no effect. Each Free…Buffer method
	/// ignores its instance and hands p to Deallocate, so p must be memory that Deallocate accepts.
	/// </summary>
	internal unsafe static void NoOpCa(ca* instance)
	{
	}

	internal unsafe static void FreeCaBuffer(ca* instance, void* p)
	{
		Deallocate(p);
	}

	internal unsafe static void NoOpCb(cb* instance)
	{
	}

	internal unsafe static void FreeCbBuffer(cb* instance, void* p)
	{
		Deallocate(p);
	}

	internal unsafe static void FreeAxBuffer(ax* instance, void* p)
	{
		Deallocate(p);
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, s.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Two-argument placement form. It ignores _Size and returns _Where unchanged.
	/// </summary>
	internal unsafe static void* @new(ulong _Size, void* _Where)
	{
		return _Where;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNullFixedSizeAllocator(FixedSizeAllocator* allocator)
	{
		// An allocator whose first 8-byte field is zero counts as null.
		return (byte)((*(long*)allocator == 0L) ? 1 : 0) != 0;
	}

	/// <summary>
	/// Returns the char pointer held in the WString's first 8 bytes without copying the text. The
	/// pointer stays valid only while that WString keeps its buffer.
	/// </summary>
	internal unsafe static char* ReadWStringPointer(WString* text)
	{
		return (char*)(*(long*)text);
	}

	/// <summary>
	/// Frees the buffer through FreeMemory but leaves the stored address in place. The WString must
	/// not be read or freed again afterwards.
	/// </summary>
	internal unsafe static void FreeWString(ToCString.WString* text)
	{
		FreeMemory((void*)(*(long*)text));
	}

	/// <summary>
	/// Same read as ReadWStringPointer, for the ToCString.WString type.
	/// </summary>
	internal unsafe static char* ReadWStringBuffer(ToCString.WString* text)
	{
		return (char*)(*(long*)text);
	}

	/// <summary>
	/// Forwards the native out-of-memory notice to the managed MemPro callback, with no arguments.
	/// </summary>
	internal static void RaiseOutOfMemory()
	{
		MemProCLR.MemPro.OutOfMemoryCallback();
	}

	internal static void RaiseDisconnected(ConnectResult result)
	{
		// Converts the native enum value to the managed ConnectResult by numeric value, so both
		// enums must keep the same numbering.
		MemProCLR.MemPro.OnDisconnected((MemProCLR.ConnectResult)result);
	}

	/// <summary>
	/// Passes the snapshot index unchanged to MemPro.OnRemoteSnapshot.
	/// </summary>
	internal static void RaiseRemoteSnapshot(int index)
	{
		MemProCLR.MemPro.OnRemoteSnapshot(index);
	}

	/// <summary>
	/// This and the other Get…Count readers below return the int at offset 0 of the object. They do
	/// no bounds or null checks, so a null argument causes an access violation.
	/// </summary>
	internal unsafe static int GetChCount(ch* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static int GetCkCount(ck* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static int GetClCount(cl* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static int GetCmCount(cm* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static int GetCnCount(cn* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static int GetCoCount(co* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static int GetCpCount(cp* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static int GetCqCount(cq* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static void ResetAd(ad* array)
	{
		acu(array, 0);
	}

	/// <summary>
	/// Reads the first int of the array, like the Get…Count helpers.
	/// </summary>
	internal unsafe static int GetAdLength(ad* array)
	{
		return *(int*)array;
	}

	internal unsafe static void DestroyCv(cv* allocator)
	{
		DestroyFixedSizeAllocator((FixedSizeAllocator*)allocator);
	}

	internal unsafe static void DestroyCw(cw* allocator)
	{
		DestroyFixedSizeAllocator((FixedSizeAllocator*)allocator);
	}

	/// <summary>
	/// The growable allocator is destroyed by the same call, through a cast.
	/// </summary>
	internal unsafe static void DestroyGrowableAllocator(GrowableFixedSizeAllocator* allocator)
	{
		DestroyFixedSizeAllocator((FixedSizeAllocator*)allocator);
	}

	internal unsafe static void NoOpCh(ch* instance)
	{
	}

	internal unsafe static void FreeChBuffer(ch* instance, void* p)
	{
		Deallocate(p);
	}

	/// <summary>
	/// The …Cleanup methods have empty bodies, so calling them does nothing.
	/// </summary>
	internal static void ChCleanup()
	{
	}

	internal unsafe static void NoOpCi(ci* instance)
	{
	}

	internal unsafe static void FreeCiBuffer(ci* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void CiCleanup()
	{
	}

	/// <summary>
	/// Returns the smallest power of two that is at least value, with a floor of 2. For example, 5
	/// gives 8, 8 gives 8, and values of 2 or less give 2. Values above 2^30 overflow int while
	/// doubling.
	/// </summary>
	internal static int NextPowerOfTwo(int value)
	{
		int size = 2;
		// Values of 2 or less skip the loop, so 0 and negative values also return 2.
		if (2 < value)
		{
			// The do-while doubles at least once. For value 3 it gives 4 and stops, since 4 is not
			// less than 3. For value 9 it goes 4, 8, 16.
			do
			{
				size *= 2;
			}
			while (size < value);
		}
		return size;
	}

	internal unsafe static void DestroyCg(cg* instance)
	{
		zh(instance);
	}

	internal unsafe static void NoOpCk(ck* instance)
	{
	}

	internal unsafe static void FreeCkBuffer(ck* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void CkCleanup()
	{
	}

	internal unsafe static void NoOpCl(cl* instance)
	{
	}

	internal unsafe static void FreeClBuffer(cl* instance, void* p)
	{
		Deallocate(p);
	}

	internal unsafe static void NoOpCm(cm* instance)
	{
	}

	internal unsafe static void FreeCmBuffer(cm* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void CmCleanup()
	{
	}

	internal unsafe static void NoOpCn(cn* instance)
	{
	}

	internal unsafe static void FreeCnBuffer(cn* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void CnCleanup()
	{
	}

	internal unsafe static int GetCxCount(cx* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static void ResetCo(co* instance)
	{
		ada(instance, 0);
	}

	internal unsafe static void NoOpCp(cp* instance)
	{
	}

	internal unsafe static void FreeCpBuffer(cp* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void CpCleanup()
	{
	}

	internal unsafe static void NoOpCq(cq* instance)
	{
	}

	internal unsafe static void FreeCqBuffer(cq* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void CqCleanup()
	{
	}

	/// <summary>
	/// Like CreateWString, this handles a cw as a GrowableFixedSizeAllocator, forwarding count to
	/// xv.
	/// </summary>
	internal unsafe static void ReserveCw(cw* allocator, int count)
	{
		xv((GrowableFixedSizeAllocator*)allocator, count);
	}

	internal unsafe static int GetAvCount(av* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static void NoOpCx(cx* instance)
	{
	}

	internal unsafe static void FreeCxBuffer(cx* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void CxCleanup()
	{
	}

	internal unsafe static void NoOpAv(av* instance)
	{
	}

	internal unsafe static void FreeAvBuffer(av* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void AvCleanup()
	{
	}

	/// <summary>
	/// instance is ignored. The int size is widened to ulong, so a negative size becomes a request
	/// near 2^64 bytes.
	/// </summary>
	internal unsafe static void* AllocateCi(ci* instance, int size)
	{
		return Allocate((ulong)size);
	}

	internal unsafe static void* AllocateAv(av* instance, int size)
	{
		return Allocate((ulong)size);
	}

	/// <summary>
	/// The size is already a ulong, so it is passed on without widening.
	/// </summary>
	internal unsafe static void* AllocateAx(ax* instance, ulong size)
	{
		return Allocate(size);
	}

	internal unsafe static void* DeleteWString(WString* text, uint flags)
	{
		// The string buffer is always released. Bit 0 of flags decides whether the 8-byte WString
		// object itself is deleted too.
		FreeWStringBuffer(text);
		if ((flags & 1U) != 0U)
		{
			delete((void*)text, 8UL);
		}
		return (void*)text;
	}

	internal unsafe static void NoOpCr(cr* instance)
	{
	}

	internal unsafe static void FreeCrBuffer(cr* instance, void* p)
	{
		Deallocate(p);
	}

	internal unsafe static void* AllocateCx(cx* instance, int size)
	{
		return Allocate((ulong)size);
	}

	/// <summary>
	/// When a equals b, MinInt, MaxInt and MaxULong all return b; the two values are equal, so
	/// either is correct.
	/// </summary>
	internal static int MinInt(int a, int b)
	{
		int result;
		if (a >= b)
		{
			result = b;
		}
		else
		{
			result = a;
		}
		return result;
	}

	internal static int MaxInt(int a, int b)
	{
		int result;
		if (a <= b)
		{
			result = b;
		}
		else
		{
			result = a;
		}
		return result;
	}

	internal static ulong MaxULong(ulong a, ulong b)
	{
		ulong result;
		if (a <= b)
		{
			result = b;
		}
		else
		{
			result = a;
		}
		return result;
	}

	internal unsafe static WString* CreateWStringCopy(cw* allocator, WString* arg)
	{
		// Storage comes from the growable allocator and the string is constructed in place, so
		// release must go back through the same allocator.
		WString* ptr = (WString*)xt((GrowableFixedSizeAllocator*)allocator);
		ConstructWString(ptr, arg);
		return ptr;
	}

	/// <summary>
	/// Empty-string counterpart of CreateWStringCopy, using the same allocator-owned storage.
	/// </summary>
	internal unsafe static WString* CreateWString(cw* allocator)
	{
		WString* ptr = (WString*)xt((GrowableFixedSizeAllocator*)allocator);
		ConstructWString(ptr);
		return ptr;
	}

	internal static void WStringCleanup()
	{
	}

	/// <summary>
	/// For example, 4294967301 (2^32 + 5) gives 5, and 4294967295 gives -1.
	/// </summary>
	internal static int ToInt(ulong value)
	{
		// The value is truncated to its low 32 bits. Values above int.MaxValue become negative or
		// wrap.
		return (int)value;
	}

	/// <summary>
	/// Rounds i up to the next multiple of alignment. For example, i = 13 and alignment = 8 give
	/// (12 / 8) * 8 + 8 = 16, and i = 16 gives 16. alignment must be nonzero. For i &lt;= 0,
	/// truncating division means i = 0 yields alignment, not 0.
	/// </summary>
	internal static int AlignUp(int i, int alignment)
	{
		// For negative i, truncation toward zero applies: i = -3 with alignment 8 gives (-4 / 8) *
		// 8 + 8 = 0 + 8 = 8, and i = -9 gives -1 * 8 + 8 = 0.
		return (i - 1) / alignment * alignment + alignment;
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, m.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Reads the first 8 bytes of the Page as an address, reinterpreted from signed to unsigned.
	/// </summary>
	internal unsafe static ulong ReadPageAddress(Page* page)
	{
		return (ulong)(*(long*)page);
	}

	/// <summary>
	/// The profiler starts on construction and stops in DestructGlobalScope, tying its lifetime to
	/// the scope object.
	/// </summary>
	internal unsafe static g.MemProGLobalScope* ConstructGlobalScope(g.MemProGLobalScope* scope)
	{
		StartProfiler();
		return scope;
	}

	/// <summary>
	/// Counterpart of ConstructGlobalScope; scope itself is not touched.
	/// </summary>
	internal unsafe static void DestructGlobalScope(g.MemProGLobalScope* scope)
	{
		StopProfiler();
	}

	internal unsafe static void InitializeGlobalScope()
	{
		StartProfiler();
		// Registers StopProfiler for process exit, so StartProfiler is paired with exactly one
		// stop.
		_atexit_m(&OnGlobalScopeExit);
	}

	/// <summary>
	/// The callback that InitializeGlobalScope registers with _atexit_m.
	/// </summary>
	internal static void OnGlobalScopeExit()
	{
		StopProfiler();
	}

	internal unsafe static int GetDhCount(dh* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static void NoOpDh(dh* instance)
	{
	}

	internal unsafe static void FreeDhBuffer(dh* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void DhCleanup()
	{
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, g.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Stores p in the key's first 8 bytes, the same field HashAddrKey reads. key is returned for
	/// chaining.
	/// </summary>
	internal unsafe static AddrKey* SetAddrKey(AddrKey* key, void* p)
	{
		*(long*)key = (long)p;
		return key;
	}

	/// <summary>
	/// Mixes the 64-bit address into a 32-bit hash. hash * 262144 is a left shift by 18, and adding
	/// ~hash spreads the low bits upward. Later steps fold high bits back down with xor-shifts and
	/// odd multipliers. All arithmetic wraps modulo 2^64, and only the low 32 bits of the last xor
	/// are returned.
	/// </summary>
	internal unsafe static uint HashAddrKey(AddrKey* key)
	{
		// The 8 bytes are read as a signed long and reinterpreted as unsigned, so addresses at or
		// above 2^63 keep every bit.
		ulong hash = (ulong)(*(long*)key);
		// 262144 is 2^18, so this is (hash << 18) + ~hash with wraparound. For a key of 0 it gives
		// ~0, so even a null address does not hash to zero.
		hash = hash * 262144UL + ~hash;
		// 21 and 65 are odd, so each multiply is a bijection modulo 2^64 and distinct inputs stay
		// distinct up to the final truncation.
		hash = (((hash >> 31) ^ hash) * 21UL);
		// 65 is 64 + 1, so this multiply equals (x << 6) + x modulo 2^64. In the same way, 21 is
		// 16 + 4 + 1.
		hash = (((hash >> 11) ^ hash) * 65UL);
		return (uint)(hash >> 22 ^ hash);
	}

	/// <summary>
	/// First int of the CallstackMemory, read like the Get…Count helpers.
	/// </summary>
	internal unsafe static int GetCallstackMemoryCount(CallstackMemory* memory)
	{
		return *(int*)memory;
	}

	/// <summary>
	/// The first int is returned as uint, so a stored -1 comes back as 4294967295.
	/// </summary>
	internal unsafe static uint GetSnapshotId(Snapshot* snapshot)
	{
		return (uint)(*(int*)snapshot);
	}

	internal unsafe static int GetDlCount(dl* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static int GetCjCount(cj* instance)
	{
		return *(int*)instance;
	}

	internal unsafe static void NoOpDl(dl* instance)
	{
	}

	internal unsafe static void FreeDlBuffer(dl* instance, void* p)
	{
		Deallocate(p);
	}

	internal static void DlCleanup()
	{
	}

	internal unsafe static void* @new(ulong __unnamed000, void* _Where, r.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// ReleaseOnFailure calls this. nestedException is null when the second failure was not an
	/// Exception.
	/// </summary>
	internal static void ThrowNestedModuleLoadError(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	/// <summary>
	/// The two ThrowModuleLoadError overloads throw the ModuleLoadException that LoadModuleChecked
	/// reports, with or without the first error attached.
	/// </summary>
	internal static void ThrowModuleLoadError(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadError(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// RegisterUnloadEvents registers OnDomainUnload through this.
	/// </summary>
	internal static void RegisterUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		int result;
		// Managed code may run only once the native DLL-main reason is above 1. Values of 0 and 1
		// give false.
		if (__scrt_native_dllmain_reason > 1U)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result != 0;
	}

	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCookie(void* cookie)
	{
		// Always returns 0. The KeepAlive call has no effect on cookie.
		global::System.GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ShouldRunManagedShutdown()
	{
		int result;
		// Managed shutdown is needed when ago() holds and rv is clear. Otherwise it is needed only
		// when agp() holds, sb is clear and native startup never left the uninitialized state.
		if (ago() && !rv)
		{
			result = 1;
		}
		else
		{
			if (!agp() || sb)
			{
				// A set sb blocks managed shutdown on this path. RunExitCallbacks clears sb, as it
				// does rv.
				result = 0;
			}
			else if (__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
		}
		return (byte)result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetNativeStartupFlag()
	{
		return rt;
	}

	/// <summary>
	/// Each Reset… method below returns one static to its starting value: 0, false or
	/// Progress.NotStarted.
	/// </summary>
	internal static void ResetInitState()
	{
		InitState = 0;
	}

	internal static void ResetExitFlag()
	{
		ExitFlag = 0;
	}

	internal static void ResetShuttingDown()
	{
		IsShuttingDown = false;
	}

	internal static void ResetProgressTertiary()
	{
		ProgressTertiary = Progress.NotStarted;
	}

	internal static void ResetProgressPrimary()
	{
		ProgressPrimary = Progress.NotStarted;
	}

	internal static void ResetProgressQuaternary()
	{
		ProgressQuaternary = Progress.NotStarted;
	}

	internal static void ResetProgressSecondary()
	{
		ProgressSecondary = Progress.NotStarted;
	}

	[SecuritySafeCritical]
	internal unsafe static void InitDefaultAppDomain(LanguageSupport* support)
	{
		// The message is stored before ags runs, so GetHandleMessage on the same handle returns
		// this text if ags throws.
		SetHandleMessage((dw*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ags();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void RegisterUnloadEvents(LanguageSupport* support)
	{
		// The failure text is stored first, so a throw from RegisterUninitializer leaves this
		// message in the handle.
		SetHandleMessage((dw*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterUninitializer(new EventHandler(OnDomainUnload));
	}

	/// <summary>
	/// OnDomainUnload and ReleaseOnFailure call this before any final teardown through ahj.
	/// </summary>
	[SecurityCritical]
	internal static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int RunExitCallbacks(void* cookie)
	{
		// Order matters here. The exit callbacks run first, and the native runtime is torn down
		// with _cexit only if ry shows it was started. The startup state is then reset to
		// uninitialized so a later check sees it as stopped.
		_exit_callback();
		// rv and sb are cleared whether or not _cexit ran, and ShouldRunManagedShutdown reads both
		// afterwards.
		rv = false;
		if (ry)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			ry = false;
		}
		sb = false;
		// Always returns 0. cookie is not used.
		return 0;
	}

	[SecurityCritical]
	[ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	[PrePrepareMethod]
	internal static void OnDomainUnload(object A_0, EventArgs A_1)
	{
		// The domain-unload path must run at most once. InitState gates it to modules that
		// finished loading, and the Exchange on ExitFlag lets only the first caller through.
		if (InitState != 0 && Interlocked.Exchange(ref ExitFlag, 1) == 0)
		{
			// rw counts loaded module instances. Only the caller that drops it to zero runs the
			// final teardown, and it does so after this domain's exit callbacks.
			bool lastReference = Interlocked.Decrement(ref rw) == 0;
			RunAppExitCallback();
			if (lastReference)
			{
				ahj();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	[SecurityCritical]
	internal unsafe static void ReleaseOnFailure(LanguageSupport* support, Exception innerException)
	{
		// Rolls back a failed load. A second exception during rollback is wrapped together with
		// the original one, so neither is lost.
		try
		{
			// Takes the same steps as OnDomainUnload's unload branch, but is not gated by
			// InitState or ExitFlag.
			bool lastReference = Interlocked.Decrement(ref rw) == 0;
			RunAppExitCallback();
			if (lastReference)
			{
				ahj();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadError(innerException, nestedException);
		}
		catch
		{
			// This bare catch receives throws that are not Exception objects, so no nested
			// exception can be passed along.
			ThrowNestedModuleLoadError(innerException, null);
		}
	}

	/// <summary>
	/// Gives support a GCHandle slot. This must happen before SetHandleMessage or GetHandleMessage
	/// is used on the same support, because both read the handle value it writes.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* AllocateLanguageSupportHandle(LanguageSupport* support)
	{
		AllocGcHandle((dw*)support);
		return support;
	}

	/// <summary>
	/// After this the slot reads 0, so the message helpers must not be used on support again.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void FreeLanguageSupportHandle(LanguageSupport* support)
	{
		FreeGcHandle((dw*)support);
	}

	[DebuggerStepThrough]
	[ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	[SecurityCritical]
	internal unsafe static void LoadModuleChecked(LanguageSupport* support)
	{
		bool counted = false;
		// Calling PrepareConstrainedRegions just before a try marks that try as a constrained
		// region. The runtime then prepares its catch and finally code in advance.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// This generic text stays in the handle unless a later SetHandleMessage call, such as
			// the one in InitDefaultAppDomain or RegisterUnloadEvents, replaces it.
			SetHandleMessage((dw*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment sits in a finally block inside a constrained region, so a thread
				// abort cannot fall between the increment and setting counted. The catch handlers
				// rely on counted to decide whether the count must be undone.
				Interlocked.Increment(ref rw);
				counted = true;
			}
			// If loading throws here, the handlers below undo the increment through
			// ReleaseOnFailure and then rethrow as ModuleLoadException. The message used is
			// whatever SetHandleMessage stored last.
			ahg(support);
		}
		catch (Exception innerException)
		{
			// Only a counted load is rolled back, so rw never drops below the number of successful
			// increments.
			if (counted)
			{
				ReleaseOnFailure(support, innerException);
			}
			// ThrowModuleLoadError always throws, so this handler never completes normally and the
			// exception is always reported as ModuleLoadException.
			ThrowModuleLoadError(GetHandleMessage((dw*)support), innerException);
		}
		catch
		{
			if (counted)
			{
				ReleaseOnFailure(support, null);
			}
			// The bare catch receives throws that are not Exception objects, so no inner exception
			// is attached.
			ThrowModuleLoadError(GetHandleMessage((dw*)support), (Exception)null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetHandleMessage(dw* handle)
	{
		// handle holds a GCHandle as a raw 64-bit value, which must have come from AllocGcHandle
		// and not yet been freed.
		IntPtr intPtr = new IntPtr(*(long*)handle);
		// The cast works for the values this code stores: null from AllocGcHandle and strings from
		// SetHandleMessage.
		return (string)global::System.Runtime.InteropServices.GCHandle.FromIntPtr(intPtr).Target;
	}

	/// <summary>
	/// Setting Target updates the entry the handle refers to. The value in the slot does not
	/// change, so nothing is written back.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static dw* SetHandleMessage(dw* handle, string t)
	{
		IntPtr intPtr = new IntPtr(*(long*)handle);
		global::System.Runtime.InteropServices.GCHandle gcHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(intPtr);
		gcHandle.Target = t;
		return handle;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void FreeGcHandle(dw* handle)
	{
		IntPtr intPtr = new IntPtr(*(long*)handle);
		global::System.Runtime.InteropServices.GCHandle gcHandle = global::System.Runtime.InteropServices.GCHandle.FromIntPtr(intPtr);
		// After Free the stored value is zeroed, so the slot no longer refers to a released
		// handle.
		gcHandle.Free();
		*(long*)handle = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static dw* AllocGcHandle(dw* handle)
	{
		// Allocates a normal handle with a null target. SetHandleMessage fills it in later.
		IntPtr intPtr = (IntPtr)global::System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(long*)handle = (long)intPtr.ToPointer();
		return handle;
	}

	[ReliabilityContract(global::System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, global::System.Runtime.ConstrainedExecution.Cer.Success)]
	[SecurityCritical]
	internal unsafe static void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
	{
		// Widens count to ulong and forwards to the overload that runs destructor on each of the
		// count elements of the given size.
		__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetManagedState()
	{
		// A null handle means no state has been stored, and null is returned instead of a
		// GCHandle.
		if (ManagedStateHandle != null)
		{
			IntPtr value = new IntPtr(ManagedStateHandle);
			// The GCHandle struct is boxed into the ValueType return value.
			return global::System.Runtime.InteropServices.GCHandle.FromIntPtr(value);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetManagedState(object value)
	{
		// The old handle value is cleared before ahw stores the new object. GetManagedState then
		// sees null until ahw sets it again.
		ManagedStateHandle = null;
		ahw(value);
	}

	/// <summary>
	/// True when ahx returns a non-null object. EnterLockScope, TryMonitorEnter and TryMonitorExit
	/// branch on this result.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasManagedState()
	{
		int result;
		if (ahx() != null)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterLockScope()
	{
		// The first entry creates the lock object and zeroes the depth. Nested entries only
		// increment the depth.
		if (!HasManagedState())
		{
			SetManagedState(new object());
			// The depth is zeroed only when the state is created; otherwise it keeps counting from
			// its current value.
			LockDepth = 0;
		}
		LockDepth++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitLockScope()
	{
		// Balances EnterLockScope. Teardown through ahy runs only when the depth returns to zero,
		// so every exit must pair with one enter.
		int depth = LockDepth;
		// Starting from 0, an exit sets the depth to -1 and skips ahy, which runs again only when
		// the depth returns to exactly 0.
		LockDepth = depth - 1;
		if (LockDepth == 0)
		{
			ahy();
		}
	}

	/// <summary>
	/// Locks on whatever ahx returns. Monitor.Enter throws ArgumentNullException if that is null,
	/// which is why TryMonitorEnter checks HasManagedState first.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void MonitorEnter()
	{
		Monitor.Enter(ahx());
	}

	/// <summary>
	/// Monitor.Exit throws SynchronizationLockException if the calling thread does not hold the
	/// lock, so each exit must follow an enter on the same thread.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void MonitorExit()
	{
		Monitor.Exit(ahx());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryMonitorEnter()
	{
		// Enters the monitor only if the lock object exists. The caller must pass true to
		// TryMonitorExit before releasing, or Monitor.Exit has no object to release.
		bool result = false;
		if (HasManagedState())
		{
			MonitorEnter();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Mirrors TryMonitorEnter. It returns false without touching the monitor when there is no
	/// state object.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryMonitorExit()
	{
		bool result = false;
		if (HasManagedState())
		{
			MonitorExit();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Enters a lock scope, which creates the state object on first entry, and reports whether it
	/// exists. Each call is balanced by LeaveManagedState.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureManagedState()
	{
		EnterLockScope();
		return HasManagedState();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void LeaveManagedState()
	{
		ExitLockScope();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		// Returns 0 when EnsureManagedState reports no state, so the caller can tell that no list
		// was set up.
		bool expected = true;
		int result = 0;
		if (EnsureManagedState() == expected)
		{
			// 256 bytes hold 32 function-pointer slots of 8 bytes each, matching the size of 32
			// set below. Begin and end both start at the same encoded pointer, which marks the
			// list as empty.
			IntPtr intPtr = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			// The list head is stored encoded and must go through DecodePointer before it is
			// dereferenced.
			ug = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			uk = ug;
			uh = 32UL;
			result = 1;
		}
		return result;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		bool expected = true;
		if (EnsureManagedState() == expected)
		{
			// Marshal.AllocHGlobal throws OutOfMemoryException instead of returning zero, so a
			// failed allocation never reaches EncodePointer.
			IntPtr intPtr = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
			// Same layout as _initatexit_m: 256 bytes for 32 slots, with begin equal to end
			// meaning empty. This variant returns 1 even when no managed state exists and nothing
			// was allocated.
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32UL;
		}
		return 1;
	}

	/// <summary>
	/// Takes the handle of the module that defines ThisModule. ResolveFunctionPointer resolves
	/// tokens against that module.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		// methodToken carries a metadata token rather than a callable address. It is resolved
		// against this module to get the real entry point.
		IntPtr functionPointer = moduleHandle.ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
		// The caller must invoke the result with the signature of the method the token names,
		// because the cast does not check it.
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
