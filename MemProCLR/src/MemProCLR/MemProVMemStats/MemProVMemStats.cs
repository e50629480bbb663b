/*
 * Holds virtual memory statistics: a Stats struct of four byte counters that can be summed, and a
 * VMemStats record that groups arrays of per-heap statistics under one time.
 */
using System;

namespace MemProCLR.MemProVMemStats
{
    public struct Stats
    {
        public System.UInt64 m_Used;
        public System.UInt64 m_Unused;
        public System.UInt64 m_Overhead;
        public System.UInt64 m_Reserved;

        /// <summary>
        /// Adds the operands field by field into a fresh value. UInt64 addition is unchecked by
        /// default, so a sum past UInt64.MaxValue wraps around instead of throwing.
        /// </summary>
        public static Stats operator + (Stats s1, Stats s2)
        {
            Stats s = new Stats();
            s.m_Used = s1.m_Used + s2.m_Used;
            s.m_Unused = s1.m_Unused + s2.m_Unused;
            s.m_Overhead = s1.m_Overhead + s2.m_Overhead;
            s.m_Reserved = s1.m_Reserved + s2.m_Reserved;
            return s;
        }
    }

    public class VMemStats
    {
        public long m_Time;
        public BasicCoalesceHeapStats[] m_InternalHeaps;
        public PageHeapStats[] m_PageHeaps;
        public FSAHeap[] m_FSAHeaps;
        public CoalesceHeapStats[] m_CoalesceHeaps;
        public LargeHeapStats[] m_LargeHeaps;
    }

}
