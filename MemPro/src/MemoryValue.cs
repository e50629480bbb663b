/*
 * Wraps a byte count so it can be shown as text and sorted. Text formats it with
 * Utils.GetMemString and, when units were requested, appends the main form's current Units;
 * assigning to Text does nothing.
 */
using System;
namespace MemPro
{
    class MemoryValue : BRIVOBEX.ITextObject, IComparable
    {
        private long m_Value;
        private bool m_ShowUnits;
        public MemoryValue(long value)
        {
            m_Value = value;
        }
        public MemoryValue(long value, bool show_units)
        {
            m_Value = value;
            m_ShowUnits = show_units;
        }
        public string Text
        {
            get
            {
                string t = Utils.GetMemString(m_Value);
                if (m_ShowUnits) { t += " " + MainForm.Inst.Units.ToString(); }
                return t;
            }
            set { }
        }
        public long Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        /// <summary>
        /// Anything that is not a MemoryValue, including null, compares as -1, so this value sorts
        /// before it.
        /// </summary>
        public int CompareTo(object obj)
        {
            MemoryValue m = obj as MemoryValue;
            if (m == null) { return -1; }
            else { return m_Value.CompareTo(m.m_Value); }
        }
    }
}
