using System;

namespace MemProCLR.MemProVMemStats
{
    /// <summary>
    /// The heaps of the profiled program's allocator, as its client reports them over time.
    /// </summary>
    public class BasicCoalesceHeapStats
    {
        public Stats m_Stats;
    }

    public class PageHeapStats
    {
        public Stats m_Stats;
    }

    /// <summary>
    /// A fixed-size allocator: every allocation of the heap is m_Size bytes.
    /// </summary>
    public class FSAHeap
    {
        public int m_Size;
        public Stats m_Stats;
    }

    /// <summary>
    /// Serves allocations from m_MinSize up to, not including, m_MaxSize.
    /// </summary>
    public class CoalesceHeapStats
    {
        public int m_MinSize;
        public int m_MaxSize;
        public Stats m_Stats;
    }

    public class LargeHeapStats
    {
        public Stats m_Stats;
    }
}
