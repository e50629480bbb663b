/*
 * Two small generic helpers: Swap exchanges two variables through a temporary, and Clamp bounds a
 * value by testing it against max first, then min.
 */
using System;

namespace BRIVOBEXCoreCLR
{
    public static class Misc
    {
        public static void Swap<T>(ref T a, ref T b)
        {
            T temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// Where min is above max, min wins.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            // Clamp(12, 0, 10) gives 10, and Clamp(-3, 0, 10) gives 0.
            if (value.CompareTo(max) > 0)
            {
                value = max;
            }
            if (value.CompareTo(min) < 0)
            {
                value = min;
            }
            return value;
        }
    }
}
