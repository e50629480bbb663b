using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using MemProCLR;

/// <summary>
/// The engine: memory capture and leaks, pages and history.
/// </summary>
internal partial class Engine
{
	const int LeakSpans = 10;

	// Each history's allocations and frees (true) in the order they were recorded.
	static Dictionary<int, List<KeyValuePair<Alloc, bool>>> m_Histories = new Dictionary<int, List<KeyValuePair<Alloc, bool>>>();
	static ulong m_HistoryMin, m_HistoryMax;

	static void ResetHistory()
	{
		m_HistoryMin = 0;
		m_HistoryMax = ulong.MaxValue;
	}

	/// <summary>
	/// Whether the session holds the program's recorded events.
	/// </summary>
	internal static bool CanGetSessionStats()
	{
		lock (m_Lock)
		{
			return m_Events.Count != 0;
		}
	}

	internal static ulong GetSnapshotMemoryCaptureSize()
	{
		lock (m_Lock)
		{
			ulong size = 0;
			foreach (SnapshotData data in m_SnapshotData.Values)
			{
				if (data.m_Capture != null)
				{
					size += (ulong)data.m_Capture.m_Roots.Count * 8;
					foreach (byte[] block in data.m_Capture.m_Blocks.Values)
					{
						size += (ulong)block.Length;
					}
				}
			}
			return size;
		}
	}

	static Dictionary<int, List<Alloc>> GroupByCallstack(List<Alloc> allocs)
	{
		Dictionary<int, List<Alloc>> stacks = new Dictionary<int, List<Alloc>>();
		foreach (Alloc alloc in allocs)
		{
			List<Alloc> stack;
			if (!stacks.TryGetValue(alloc.StackID, out stack))
			{
				stacks[alloc.StackID] = stack = new List<Alloc>();
			}
			stack.Add(alloc);
		}
		return stacks;
	}

	internal unsafe static Dictionary<int, List<Alloc>> GetAllocsByCallstack(ElroTia.MemPro.Snapshot* snapshot)
	{
		lock (m_Lock)
		{
			return GroupByCallstack(m_SnapshotData[snapshot->m_UniqueID].m_Allocs);
		}
	}

	/// <summary>
	/// The allocations of a snapshot that nothing points to. In a full snapshot: those not reached from
	/// the pointers in the program's globals, through the pointers in the allocations' bytes (a pointer
	/// anywhere inside an allocation reaches it). In a shutdown snapshot: all of them.
	/// </summary>
	static HashSet<ulong> FindUnreferenced(SnapshotData data)
	{
		HashSet<ulong> unreferenced = new HashSet<ulong>();
		if (!data.m_Shutdown && data.m_Capture == null)
		{
			return unreferenced;
		}
		List<Alloc> allocs = new List<Alloc>(data.m_Allocs);
		allocs.Sort((a, b) => a.Addr.CompareTo(b.Addr));
		ulong[] starts = allocs.ConvertAll(alloc => alloc.Addr).ToArray();
		Array.ForEach(starts, addr => unreferenced.Add(addr));
		if (data.m_Capture == null)
		{
			return unreferenced;
		}
		Stack<ulong> pointers = new Stack<ulong>(data.m_Capture.m_Roots);
		while (pointers.Count != 0)
		{
			ulong pointer = pointers.Pop();
			int index = Array.BinarySearch(starts, pointer);
			index = index >= 0 ? index : ~index - 1;
			if (index < 0 || pointer >= starts[index] + allocs[index].Size || !unreferenced.Remove(starts[index]))
			{
				continue;
			}
			byte[] bytes;
			if (data.m_Capture.m_Blocks.TryGetValue(starts[index], out bytes))
			{
				for (int offset = 0; offset + m_PointerSize <= bytes.Length; offset += m_PointerSize)
				{
					pointers.Push(m_PointerSize == 8 ? BitConverter.ToUInt64(bytes, offset) : BitConverter.ToUInt32(bytes, offset));
				}
			}
		}
		return unreferenced;
	}

	/// <summary>
	/// For each callstack of the snapshot, its outstanding allocations over time and
	/// the scores (0 to 1) that make it look like a leak, most suspect first. The session, from its start to
	/// the snapshot, is cut into 10 equal spans:
	///   gradient: the share of spans that made allocations still outstanding (steady growth gives 1);
	///   deceleration: how many fewer the second half made than the first (1 - second / first);
	///   age distribution: how evenly they spread over the spans, 1 / (1 + standard deviation / mean);
	///   size: log2 of their mean size / 16, at most 1.
	/// The suspect-leak confidence is the gradient, times (1 - deceleration), the age distribution and the
	/// size score for each flag given. MarkReachable counts the unreferenced allocations (FindUnreferenced).
	/// Callstacks with no unreferenced allocation scoring under min_score, and those with a frame matching
	/// a filter ('*' wildcards; text without one matches anywhere), are left out.
	/// </summary>
	internal unsafe static void GetCallstackLeakGraphs(ElroTia.MemPro.Snapshot* snapshot, List<CallstackGraph> graphs, float min_score, IEnumerable<string> filters, LeakFlags flags)
	{
		try
		{
			lock (m_Lock)
			{
				graphs.Clear();
				SnapshotData data = m_SnapshotData[snapshot->m_UniqueID];
				HashSet<ulong> unreferenced = (flags & LeakFlags.MarkReachable) != 0 ? FindUnreferenced(data) : new HashSet<ulong>();
				List<Regex> exclude = new List<string>(filters).ConvertAll(filter => Wildcard(filter.Contains("*") ? filter : "*" + filter + "*"));
				Dictionary<int, List<Alloc>> stacks = GroupByCallstack(data.m_Allocs);
				int done = 0;
				foreach (KeyValuePair<int, List<Alloc>> stack in stacks)
				{
					m_Progress = 100 * done++ / stacks.Count;
					if (!Array.Exists(m_Stacks[stack.Key], addr => Matches(exclude, Symbol(addr))))
					{
						CallstackGraph graph = ScoreCallstack(stack.Key, stack.Value, data.m_Time, unreferenced, flags);
						if (graph.m_UnreferencedAllocCount != 0 || graph.m_SuspectLeakConfidence >= min_score)
						{
							graphs.Add(graph);
						}
					}
				}
				graphs.Sort((a, b) => a.m_UnreferencedAllocSize != b.m_UnreferencedAllocSize ? b.m_UnreferencedAllocSize.CompareTo(a.m_UnreferencedAllocSize) : b.m_SuspectLeakConfidence.CompareTo(a.m_SuspectLeakConfidence));
			}
		}
		finally
		{
			m_Finished = true;
		}
	}

	static CallstackGraph ScoreCallstack(int stack_id, List<Alloc> allocs, long time, HashSet<ulong> unreferenced, LeakFlags flags)
	{
		CallstackGraph graph = new CallstackGraph();
		graph.m_CallstackID = stack_id;
		allocs.Sort((a, b) => a.Time.CompareTo(b.Time));
		graph.Allocs = new CallstackGraphAlloc[allocs.Count];
		int[] spans = new int[LeakSpans];
		double length = Math.Max(1, time);
		for (int i = 0; i < allocs.Count; ++i)
		{
			Alloc alloc = allocs[i];
			spans[Math.Max(0, Math.Min(LeakSpans - 1, (int)(alloc.Time * LeakSpans / length)))] += 1;
			graph.m_OutstandingAllocCount += 1;
			graph.m_OutstandingMemory += (long)alloc.Size;
			graph.Allocs[i] = new CallstackGraphAlloc();
			graph.Allocs[i].m_Time = alloc.Time;
			graph.Allocs[i].m_Size = alloc.Size;
			graph.Allocs[i].m_Unreferenced = unreferenced.Contains(alloc.Addr);
			if (graph.Allocs[i].m_Unreferenced)
			{
				graph.m_UnreferencedAllocCount += 1;
				graph.m_UnreferencedAllocSize += (long)alloc.Size;
			}
		}
		double mean = (double)allocs.Count / LeakSpans, variance = 0;
		int used = 0, first = 0, second = 0;
		for (int i = 0; i < LeakSpans; ++i)
		{
			used += spans[i] != 0 ? 1 : 0;
			first += i < LeakSpans / 2 ? spans[i] : 0;
			second += i < LeakSpans / 2 ? 0 : spans[i];
			variance += (spans[i] - mean) * (spans[i] - mean) / LeakSpans;
		}
		graph.m_GradientScore = (float)used / LeakSpans;
		graph.m_DecelerationScore = second < first ? 1 - (float)second / first : 0;
		graph.m_AgeDistributionScore = (float)(1 / (1 + Math.Sqrt(variance) / mean));
		graph.m_SizeScore = (float)Math.Min(1, Math.Log(Math.Max(1, graph.m_OutstandingMemory / allocs.Count), 2) / 16);
		float confidence = graph.m_GradientScore;
		if ((flags & LeakFlags.AdjustForDeceleration) != 0)
		{
			confidence *= 1 - graph.m_DecelerationScore;
		}
		if ((flags & LeakFlags.AdjustForAgeDistribution) != 0)
		{
			confidence *= graph.m_AgeDistributionScore;
		}
		if ((flags & LeakFlags.AdjustForSizeOfAlloc) != 0)
		{
			confidence *= graph.m_SizeScore;
		}
		graph.m_SuspectLeakConfidence = confidence;
		return graph;
	}

	internal unsafe static List<Page> GetPages(ElroTia.MemPro.Snapshot* snapshot)
	{
		lock (m_Lock)
		{
			SnapshotData data = m_SnapshotData[snapshot->m_UniqueID];
			ulong page_size = (ulong)m_PageSize;
			Dictionary<ulong, List<Alloc>> on_page = new Dictionary<ulong, List<Alloc>>();
			foreach (Alloc alloc in data.m_Allocs)
			{
				for (ulong page = alloc.Addr / page_size * page_size; page < alloc.Addr + alloc.Size; page += page_size)
				{
					List<Alloc> allocs;
					if (!on_page.TryGetValue(page, out allocs))
					{
						on_page[page] = allocs = new List<Alloc>();
					}
					allocs.Add(alloc);
				}
			}
			List<Page> pages = new List<Page>();
			foreach (Event e in data.m_Pages.Values)
			{
				List<Alloc> allocs;
				ulong usage = 0;
				if (on_page.TryGetValue(e.m_Addr, out allocs))
				{
					foreach (Alloc alloc in allocs)
					{
						usage += Math.Min(alloc.Addr + alloc.Size, e.m_Addr + page_size) - Math.Max(alloc.Addr, e.m_Addr);
					}
				}
				Page page = new Page(e.m_Addr, (PageState)e.m_StackID, (PageType)e.m_Type, e.m_Protection, -1, (int)usage);
				if (allocs != null)
				{
					page.Allocs.AddRange(allocs);
				}
				pages.Add(page);
			}
			return pages;
		}
	}

	/// <summary>
	/// GetHistory: the allocations made and the frees done in [start, end) over the session.
	/// </summary>
	internal unsafe static ElroTia.MemPro.History* CreateHistory(ulong start, ulong end)
	{
		lock (m_Lock)
		{
			List<KeyValuePair<Alloc, bool>> data = new List<KeyValuePair<Alloc, bool>>();
			Dictionary<ulong, Alloc> live = new Dictionary<ulong, Alloc>();
			foreach (Event e in m_Events)
			{
				Alloc freed = e.m_Kind != MsgPages ? Apply(e, live, null) : null;
				if (e.m_Kind == MsgPages || e.m_Addr < start || e.m_Addr >= end)
				{
					continue;
				}
				if (e.m_Kind == MsgAlloc)
				{
					data.Add(new KeyValuePair<Alloc, bool>(live[e.m_Addr], false));
				}
				else if (freed != null)
				{
					data.Add(new KeyValuePair<Alloc, bool>(new Alloc(freed.Addr, freed.Size, freed.StackID, e.m_Time), true));
				}
			}
			ElroTia.MemPro.History* history = (ElroTia.MemPro.History*)Marshal.AllocHGlobal(sizeof(ElroTia.MemPro.History));
			history->m_ID = ++m_NextID;
			history->m_MinAddr = start;
			history->m_MaxAddr = end;
			m_Histories[history->m_ID] = data;
			return history;
		}
	}

	/// <summary>
	/// The History's destructor: drops its managed data.
	/// </summary>
	internal unsafe static void DestroyHistory(ElroTia.MemPro.History* history)
	{
		lock (m_Lock)
		{
			m_Histories.Remove(history->m_ID);
		}
	}

	internal unsafe static void delete(void* pointer, ulong size)
	{
		Marshal.FreeHGlobal((IntPtr)pointer);
	}

	/// <summary>
	/// Narrows what every History reports to [min_addr, max_addr), as the history view zooms in.
	/// </summary>
	internal static void SetHistoryRange(ulong min_addr, ulong max_addr)
	{
		lock (m_Lock)
		{
			m_HistoryMin = min_addr;
			m_HistoryMax = max_addr;
		}
	}

	internal unsafe static List<KeyValuePair<Alloc, bool>> GetHistoryEvents(ElroTia.MemPro.History* history)
	{
		lock (m_Lock)
		{
			return m_Histories[history->m_ID].FindAll(e => e.Key.Addr >= m_HistoryMin && e.Key.Addr < m_HistoryMax);
		}
	}
}
