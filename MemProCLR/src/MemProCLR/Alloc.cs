/*
 * Holds one allocation record as an immutable value: its address, its size, the callstack ID it
 * was made from and its time. Each field is set once in the constructor and read back only through
 * getters.
 */
using System;

namespace MemProCLR
{
    public class Alloc
    {
        public Alloc(System.UInt64 addr, System.UInt64 size, int stack_id, long time)
        {
            m_Addr = addr;
            m_Size = size;
            m_StackID = stack_id;
            m_Time = time;
        }

        public System.UInt64 Addr
        {
            get
            {
                return m_Addr;
            }
        }
        public System.UInt64 Size
        {
            get
            {
                return m_Size;
            }
        }
        /// <summary>
        /// This is the same int key that MemPro.GetCallstack takes, so it can be passed there to
        /// fetch the stack behind this allocation.
        /// </summary>
        public int StackID
        {
            get
            {
                return m_StackID;
            }
        }
        public long Time
        {
            get
            {
                return m_Time;
            }
        }

        private System.UInt64 m_Addr;
        private System.UInt64 m_Size;
        private int m_StackID;
        private long m_Time;
    }
}
