/*
 * Clamps any comparable value into an inclusive range, using only CompareTo.
 */
using System;

namespace Eltador.ExtensionMethods
{
    public static class GenericExtensionMethods
    {
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // min is checked first, so if min exceeds max, min wins: Clamp(5, 10, 0) returns 10
            // without comparing against max.
            if (val.CompareTo(min) < 0)
            {
                return min;
            }

            if (val.CompareTo(max) > 0)
            {
                return max;
            }

            return val;
        }
    }
}
