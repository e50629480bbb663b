/*
 * Holds a callstack as two parallel arrays, one of frame addresses and one of symbol strings, plus
 * a type name. Reverse can flip the frame order of both arrays in place.
 */
using System;

namespace MemProCLR
{
    public partial class Callstack
    {
        /// <summary>
        /// Returns the stored array itself, not a copy, so a later Reverse also changes what
        /// earlier callers hold.
        /// </summary>
        public System.UInt64[] Addresses
        {
            get
            {
                return m_Addresses;
            }
        }
        public string[] Symbols
        {
            get
            {
                return m_Symbols;
            }
        }

        /// <summary>
        /// Swaps entries from both ends towards the middle of each array on its own. For length 5,
        /// indices 0↔4 and 1↔3 swap and 2 stays put. Reversing both arrays keeps address i paired
        /// with symbol i when their lengths match.
        /// </summary>
        public void Reverse()
        {
            for (int i = 0; i < m_Addresses.Length / 2; ++i)
            {
                System.UInt64 temp = m_Addresses[i];
                m_Addresses[i] = m_Addresses[m_Addresses.Length - 1 - i];
                m_Addresses[m_Addresses.Length - 1 - i] = temp;
            }

            for (int i = 0; i < m_Symbols.Length / 2; ++i)
            {
                string temp = m_Symbols[i];
                m_Symbols[i] = m_Symbols[m_Symbols.Length - 1 - i];
                m_Symbols[m_Symbols.Length - 1 - i] = temp;
            }
        }

        public string TypeName
        {
            get
            {
                return mp_TypeName;
            }
        }

        private System.UInt64[] m_Addresses;
        private string[] m_Symbols;
        private string mp_TypeName;
    }
}
