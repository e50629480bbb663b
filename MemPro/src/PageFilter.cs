namespace MemPro
{
    /// <summary>
    /// Which page kinds the memory view colours in their own colour (see Colours.GetBrush).
    /// </summary>
    class PageFilter
    {
        public bool m_ShowCommitted = true;
        public bool m_ShowAllocated = true;
        public bool m_ShowImage = true;
    }
}
