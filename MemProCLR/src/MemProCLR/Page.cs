/*
 * Describes one memory page: its address, state, type, protection flags, the callstack ID behind
 * it and how much of it is in use, plus a list of the allocations on it. Every value except the
 * list is fixed in the constructor. The list starts empty and is filled through the Allocs getter.
 */
using System.Collections.Generic;

namespace MemProCLR
{
    public class Page
    {
        public Page(System.UInt64 addr, PageState state, PageType type, uint protection, int stack_id, int usage)
        {
            m_Addr = addr;
            m_State = state;
            m_Type = type;
            m_Protection = protection;
            m_StackID = stack_id;
            // usage arrives as an int and is converted to UInt64. A negative value wraps, so -1
            // becomes 18446744073709551615.
            m_Usage = (System.UInt64) usage;
            // Each page gets its own empty list, so allocations added to one page never show up on
            // another.
            mp_Allocs = new List<Alloc>();
        }

        public System.UInt64 Addr
        {
            get
            {
                return m_Addr;
            }
        }
        public PageState State
        {
            get
            {
                return m_State;
            }
        }
        public PageType Type
        {
            get
            {
                return m_Type;
            }
        }
        public uint Protection
        {
            get
            {
                return m_Protection;
            }
        }
        public int StackID
        {
            get
            {
                return m_StackID;
            }
        }
        public System.UInt64 Usage
        {
            get
            {
                return m_Usage;
            }
        }
        /// <summary>
        /// Returns the live list, not a copy. Anything added or removed through one reference shows
        /// up in every later read.
        /// </summary>
        public List<Alloc> Allocs
        {
            get
            {
                return mp_Allocs;
            }
        }

        private System.UInt64 m_Addr;
        private PageState m_State;
        private PageType m_Type;
        private uint m_Protection;
        private int m_StackID;
        private System.UInt64 m_Usage;
        private List<Alloc> mp_Allocs;
    }
}
