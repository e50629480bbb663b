/*
 * Draws a horizontal strip with one 8-pixel column per entry in a page list, coloured through
 * Colours and the page filter, under a title and the first and last visible addresses. Initialise
 * must supply the list before selection or scrolling is used; until then painting only clears to
 * gray. m_ScrollX is a pixel offset, and the left-edge page index is derived from it. Keys,
 * left-drag and clicks move the selected page and raise PageSelected. Middle or right drags pan
 * the strip and raise PageBarScroll. Hovering shows the page's address, state, type and
 * protection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using MemProCLR;
namespace MemPro
{
    class PageBar : Control
    {
        private static Font m_MemFont = new Font("Consolas", 8f, FontStyle.Regular, GraphicsUnit.Point, 0);
        public delegate void PageSelectedHandler(int sel_page_index);
        public delegate void ScrollHandler();
        public event ScrollHandler PageBarScroll;
        public event PageSelectedHandler PageSelected;
        private MemProCLR.Snapshot m_Snapshot;
        /// <summary>
        /// Pixel offset of the strip. SetScrollX keeps it between 0 and (Count-1)*8, so the last
        /// page can be scrolled to the left edge.
        /// </summary>
        private int m_ScrollX;
        /// <summary>
        /// The top 15 pixels hold the title and addresses. The 8-pixel selection bars sit directly
        /// below this strip and at the bottom edge.
        /// </summary>
        private const int m_BarY = 15;
        private const int m_PageWidth = 8;
        private bool m_Dragging = false;
        private Point m_StartDragPt;
        private int m_LastDragMouseX;
        private bool m_DraggingSelPage = false;
        private List<Page> m_Pages;
        private const int m_SelBarHeight = 8;
        private Brush m_BackBrush;
        private ToolTip m_AddressToolTip = new ToolTip();
        private int m_SelPageIndex;
        private PageFilter m_PageFilter;
        /// <summary>
        /// Width of the selection frame in bytes. OnPaint converts it to pixels relative to the
        /// system page size.
        /// </summary>
        private ulong m_SelBarWidthInBytes;
        /// <summary>
        /// Last mouse x that built the tooltip, so vertical-only movement does not rebuild and
        /// re-show it.
        /// </summary>
        private int m_AddressToolTipX = 0;
        public PageBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // For focus
            SetStyle(ControlStyles.Selectable, true);
        }
        public void Initialise(Snapshot snapshot, List<Page> pages, PageFilter page_filter)
        {
            m_Snapshot = snapshot;
            m_Pages = pages;
            m_PageFilter = page_filter;


        }
        protected override void OnResize(EventArgs e)
        {
            Refresh();
            base.OnResize(e);
        }
        /// <summary>
        /// Arrow keys are handled here so that dialog navigation does not consume them. Returning
        /// true marks the key as handled.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                {
                    int p = Math.Max(0, m_SelPageIndex - 1);
                    if (m_SelPageIndex != p)
                    {
                        SetSelPageIndex(p);
                        ScrollSelPageIntoView();
                        Refresh();
                    }
                } return true;
                case Keys.Right:
                {
                    int p = m_Pages == null ? m_SelPageIndex : Math.Min(m_SelPageIndex + 1, m_Pages.Count - 1);
                    if (m_SelPageIndex != p)
                    {
                        SetSelPageIndex(p);
                        ScrollSelPageIntoView();
                        Refresh();
                    }
                } return true;
                default:
                    return base.ProcessDialogKey(keyData);
            }
        }
        /// <summary>
        /// Scrolls the least distance needed to show the selected page. For example, with width
        /// 200, scroll 0 and index 30, the page is at x 240 and 192 &lt; 240, so scroll becomes
        /// 240-200+8 = 48 and the page fills pixels 192 to 199.
        /// </summary>
        private void ScrollSelPageIntoView()
        {
            int sel_page_x = m_SelPageIndex * m_PageWidth;
            if (m_ScrollX > sel_page_x) { SetScrollX(sel_page_x); }
            else if (m_ScrollX + ClientSize.Width - m_PageWidth < sel_page_x) { SetScrollX(Math.Max(0, sel_page_x - ClientSize.Width + m_PageWidth)); }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_Pages == null)
            {
                e.Graphics.Clear(Color.Gray);
                return;
            }
            if (m_BackBrush == null) { m_BackBrush = new SolidBrush(BackColor); }
            e.Graphics.FillRectangle(m_BackBrush, 0, m_BarY, ClientSize.Width, m_SelBarHeight);
            e.Graphics.FillRectangle(m_BackBrush, 0, ClientSize.Height - m_SelBarHeight, ClientSize.Width, m_SelBarHeight);
            Rectangle r = new Rectangle(1, m_BarY + m_SelBarHeight, ClientSize.Width - 2, ClientSize.Height - m_SelBarHeight * 2 - m_BarY - 1);
            // With scroll 21, the first page index is 2 and drawing starts at x = -5, so that page
            // shows partly clipped.
            int first_page_index = m_ScrollX / m_PageWidth;
            int x = -(m_ScrollX % m_PageWidth);
            // Adding 2 covers partly visible pages at both ends. The Min stops the loop at the end
            // of the list.
            int num_pages_to_display = (r.Width / m_PageWidth) + 2;
            num_pages_to_display = Math.Min(num_pages_to_display, m_Pages.Count - first_page_index);
            for (int i = 0; i < num_pages_to_display; i++)
            {
                int page_index = first_page_index + i;
                if (page_index >= 0 && page_index < m_Pages.Count)
                {
                    Page p = m_Pages[page_index];
                    Brush page_brush = Colours.GetBrush(p, m_PageFilter);
                    Rectangle page_rect = new Rectangle(x, r.Top, m_PageWidth, r.Height);
                    e.Graphics.FillRectangle(page_brush, page_rect);
                    e.Graphics.DrawLine(Pens.Black, page_rect.Right - 1, page_rect.Top, page_rect.Right - 1, page_rect.Bottom - 1);
                    x += m_PageWidth;
                }
            }
            e.Graphics.DrawRectangle(Pens.Black, 0, m_BarY + m_SelBarHeight - 1, ClientSize.Width - 1, ClientSize.Height - m_SelBarHeight * 2 - m_BarY - 1);
            // Selected page frame
            int sel_bar_x = (m_SelPageIndex * m_PageWidth) - m_ScrollX;
            // Multiplying before dividing keeps partial pages. With a 4096-byte system page, 65536
            // bytes gives 65536*8/4096 = 128 pixels.
            int sel_page_width = (int) ((m_SelBarWidthInBytes * (ulong) m_PageWidth) / (ulong) MemProCLR.MemPro.SysPageSize);
            e.Graphics.FillRectangle(Brushes.Black, sel_bar_x - 1, m_BarY, sel_page_width, m_SelBarHeight);
            e.Graphics.FillRectangle(Brushes.Black, sel_bar_x - 1, ClientSize.Height - m_SelBarHeight, sel_page_width, m_SelBarHeight);
            e.Graphics.DrawLine(Pens.Black, sel_bar_x - 1, m_BarY, sel_bar_x - 1, m_BarY + ClientSize.Height);
            e.Graphics.DrawLine(Pens.Black, sel_bar_x - 1 + sel_page_width, m_BarY, sel_bar_x - 1 + sel_page_width, m_BarY + ClientSize.Height);
            string title = "4K Pages";
            SizeF title_size = e.Graphics.MeasureString(title, Font);
            e.Graphics.DrawString(title, Font, Brushes.Black, (Width - (int) (title_size.Width)) / 2, 0);
            // First visible page address 
            int first_visible_page = BRIVOBEXCoreCLR.Misc.Clamp(first_page_index, 0, m_Pages.Count - 1);
            string first_addr = Utils.ToHexString(first_visible_page >= 0 && first_visible_page < m_Pages.Count ? m_Pages[first_visible_page].Addr : 0);
            e.Graphics.DrawString(first_addr, m_MemFont, Brushes.Black, 0, 0);
            // Last visible page address
            int last_page_index = first_page_index + Width / m_PageWidth;
            int last_page_extra = last_page_index > m_Pages.Count ? last_page_index - m_Pages.Count : 0;
            last_page_index = BRIVOBEXCoreCLR.Misc.Clamp(last_page_index, 0, m_Pages.Count - 1);
            string last_addr = Utils.ToHexString((last_page_index >= 0 && last_page_index < m_Pages.Count ? m_Pages[last_page_index].Addr : 0) + ((ulong) last_page_extra * (ulong) MemProCLR.MemPro.SysPageSize));
            SizeF size = e.Graphics.MeasureString(last_addr, m_MemFont);
            e.Graphics.DrawString(last_addr, m_MemFont, Brushes.Black, Width - (int) (size.Width), 0);
        }
        /// <summary>
        /// Clicks in the title strip are ignored. Capture keeps mouse moves arriving while a drag
        /// leaves the control.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Y > m_BarY)
            {
                if (e.Button == MouseButtons.Left)
                {
                    SelectPage(e.X);
                    m_DraggingSelPage = true;
                    Capture = true;
                }
                else if (e.Button == MouseButtons.Middle || e.Button == MouseButtons.Right)
                {
                    m_Dragging = true;
                    Capture = true;
                    m_StartDragPt = e.Location;
                    m_LastDragMouseX = e.X;
                }
            }
            base.OnMouseDown(e);
        }
        /// <summary>
        /// Maps a client x to a page index. For example, x 13 with scroll 21 gives 34/8 = 4. The
        /// result can be past the end of the list.
        /// </summary>
        private int GetPageIndex(int x)
        {
            return (x + m_ScrollX) / m_PageWidth;
        }
        private void SelectPage(int x)
        {
            int p = GetPageIndex(x);
            SetSelPageIndex(p);
        }
        /// <summary>
        /// Clamps the index into the list and fires PageSelected only when the index changes, so
        /// repeated drag moves over one page raise no events. m_Pages must be set first.
        /// </summary>
        public void SetSelPageIndex(int page_index)
        {
            page_index = BRIVOBEXCoreCLR.Misc.Clamp(page_index, 0, m_Pages.Count - 1);
            if (m_SelPageIndex != page_index)
            {
                m_SelPageIndex = page_index;
                if (PageSelected != null) { PageSelected(m_SelPageIndex); }
                Refresh();
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_DraggingSelPage) { SelectPage(e.X); }
            else if (m_Dragging)
            {
                // Pans by the movement since the last event. Dragging right lowers the scroll, so
                // the content follows the mouse.
                int dx = e.X - m_LastDragMouseX;
                m_LastDragMouseX = e.X;
                if (dx != 0)
                {
                    SetScrollX(m_ScrollX - dx);
                    Refresh();
                }
            }
            // The tooltip updates whether or not a drag is in progress.
            int p = GetPageIndex(e.X);
            if (m_Pages != null && p >= 0 && p < m_Pages.Count)
            {
                if (e.X != m_AddressToolTipX)
                {
                    Page page = m_Pages[p];
                    ulong addr = page.Addr;
                    string tool_tip = "";
                    tool_tip += "0x" + addr.ToString("X16") + "\n";
                    tool_tip += "State: " + page.State.ToString() + "\n";
                    tool_tip += "Type: " + page.Type.ToString() + "\n";
                    tool_tip += "Protection: " + page.Protection.ToString() + "\n";
                    m_AddressToolTip.Show(tool_tip, this, e.X, ClientSize.Height - m_SelBarHeight);
                    m_AddressToolTipX = e.X;
                }
            }
            else { m_AddressToolTip.Hide(this); }
            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Capture = false;
                m_DraggingSelPage = false;
            }
            else if (e.Button == MouseButtons.Middle || e.Button == MouseButtons.Right)
            {
                Capture = false;
                m_Dragging = false;
            }
            base.OnMouseUp(e);
        }
        /// <summary>
        /// Releases capture and stops panning, so a mouse-up lost to another window cannot leave
        /// the bar panning.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            Capture = false;
            m_AddressToolTip.Hide(this);
            m_Dragging = false;
            base.OnLostFocus(e);
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            m_AddressToolTip.Hide(this);
        }
        /// <summary>
        /// Puts the given page at the left edge. The check is at page granularity, so an offset
        /// already inside that page is kept.
        /// </summary>
        public void ScrollToPageIndex(int page_index)
        {
            if (m_ScrollX / m_PageWidth != page_index)
            {
                SetScrollX(page_index * m_PageWidth);
                Refresh();
            }
        }
        /// <summary>
        /// Each call clamps, repaints and raises PageBarScroll, even if the clamped value is
        /// unchanged.
        /// </summary>
        private void SetScrollX(int x)
        {
            m_ScrollX = BRIVOBEXCoreCLR.Misc.Clamp(x, 0, (m_Pages.Count - 1) * m_PageWidth);
            Refresh();
            if (PageBarScroll != null) { PageBarScroll(); }
        }
        /// <summary>
        /// Address of the page at the left edge, or 0 if the scroll does not map to a page.
        /// </summary>
        public ulong ScrollAddr
        {
            get
            {
                int page_index = m_ScrollX / m_PageWidth;
                if (page_index < 0 || page_index >= m_Pages.Count) { return 0; }
                return m_Pages[page_index].Addr;
            }
        }
        /// <summary>
        /// Rounds up so that a partly visible column counts. For example, width 100 gives (100+7)/8
        /// = 13.
        /// </summary>
        public int VisiblePageCount
        {
            get { return (ClientSize.Width + m_PageWidth - 1) / m_PageWidth; }
        }
        public ulong SelBarWidthInBytes
        {
            get { return m_SelBarWidthInBytes; }
            // Setting the width repaints at once so that the frame matches.
            set
            {
                m_SelBarWidthInBytes = value;
                Refresh();
            }
        }
    }
}
