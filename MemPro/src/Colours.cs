/*
 * Turns colours and virtual-memory page states into cached GDI+ brushes and pens, and holds the
 * shared palette used by the drawing code. GetBrush(Page, PageFilter) picks a colour from the page
 * state and the filter flags. Committed pages go to GetCommittedBrush, which shades them by usage.
 * Every result passes through the colour-keyed caches, so each distinct colour builds one brush or
 * pen that is shared and never disposed here.
 */
using MemProCLR;
using System;
using System.Collections.Generic;
using System.Drawing;


namespace MemPro
{
    class Colours
    {
        public static Brush GetBrush(Color colour)
        {
            Brush result;
            // On the first request for a colour a brush is created and stored; later calls return
            // that same instance, so callers must not dispose it.
            if (!m_Brushes.TryGetValue(colour, out result))
            {
                result = new SolidBrush(colour);
                m_Brushes[colour] = result;
            }
            return result;
        }

        public static Pen GetPen(Color colour)
        {
            Pen result;
            if (!m_Pens.TryGetValue(colour, out result))
            {
                result = new Pen(colour);
                m_Pens[colour] = result;
            }
            return result;
        }

        public static Brush GetBrush(Page page, PageFilter page_filter)
        {
            // A missing page is drawn gray, not treated as free.
            if(page == null)
            {
                return GetBrush(Color.Gray);
            }

            switch(page.State)
            {
                case PageState.PAGE_FREE:
                    return GetBrush(Free);
                case PageState.PAGE_RESERVED:
                    return GetBrush(Reserved);
                case PageState.PAGE_COMMITTED:
                    // Image-backed committed pages get the Image colour only while m_ShowImage is
                    // set; otherwise they fall through to usage shading.
                    if(page.Type == PageType.MEM_IMAGE && page_filter.m_ShowImage)
                    {
                        return GetBrush(Image);
                    }
                    return GetCommittedBrush(page, page_filter);
            }
            
            // Any state not handled above is shown in red.
            return GetBrush(Color.Red);
        }

        private static Brush GetCommittedBrush(Page page, PageFilter page_filter)
        {
            if(!page_filter.m_ShowCommitted)
            {
                // Don't show committed pages, but our filter says to show reserved, so show the page as reserved
                return GetBrush(Reserved);
            }

            if(!page_filter.m_ShowAllocated)
            {
                // Don't show the allocated parts of committed pages, but our filter says to show committed, so show the page as committed
                return GetBrush(Committed);
            }

            // Lerp between colours based on usage percentage
            float ratio = (float)page.Usage / MemProCLR.MemPro.SysPageSize;
            // For example, a usage of 2048 with a page size of 4096 gives a ratio of 0.5, halfway
            // between Committed and Allocated; a usage above the page size gives red.
            return GetBrush(ratio >= 0.0f && ratio <= 1.0f ? Utils.Lerp(Committed, Allocated, ratio) : Color.Red);
        }

        /// <summary>
        /// Color equality includes name state, so Color.Red and the same ARGB built with FromArgb
        /// are separate keys.
        /// </summary>
        private static Dictionary<Color, Brush> m_Brushes = new Dictionary<Color, Brush>();
        private static Dictionary<Color, Pen> m_Pens = new Dictionary<Color, Pen>();

        /// <summary>
        /// These fields are mutable; a change affects brushes requested afterwards, while brushes
        /// already cached for old colours stay in the dictionary.
        /// </summary>
        public static Color Free = Color.White;
        public static Color Reserved = Color.MediumPurple;
        public static Color Committed = Color.FromArgb(200, 255, 255);
        public static Color Image = Color.Yellow;
        public static Color Allocated = Color.FromArgb(0, 255, 0);

        // Historical graph colours
        public static Color GraphBackColour = Color.FromArgb(115, 115, 115);
        public static Color GraphAxisColour = Color.Black;
        public static Color GraphAxisFontColour = Color.White;
        public static Color GraphGridColour = Color.FromArgb(140, 140, 140);

        // Allocation Sizes colours
        public static Color AllocationSizes = Color.Yellow;
        public static Color AllocationSizesHighlight = Color.Red;
        public static Color AllocationSizesTotal = Color.DarkGray;
        public static Color AllocationSizesTotalHighlight = Color.DarkBlue;

        // Callstack colours
        public static Color CallstackGraphColour = GraphBackColour;
        public static Color CallstackGraphLineColour = Color.Black;
        public static Color HoverSpotColour = Color.Red;

        // Measurement Line colours
        public static Color GraphMeasureLine = Color.FromArgb(170, 170, 170);

        /// <summary>
        /// Integer division truncates, so a channel of 100 becomes 255 - 155/2 = 178, then 2 * 178
        /// / 3 = 118.
        /// </summary>
        public static Color GetGraphFillColour(Color colour)
        {
            // Lerp towards White, but not all the way
            int red = 255 - (255 - colour.R) / 2;
            int green = 255 - (255 - colour.G) / 2;
            int blue = 255 - (255 - colour.B) / 2;

            // Make slightly less bright
            red = 2 * red / 3;
            // Scaling by two thirds keeps every channel at or below 170, even for white.
            green = 2 * green / 3;
            blue = 2 * blue / 3;

            return Color.FromArgb(red, green, blue);
        }
    }
}
