/*
 * Extension helpers that turn an untyped array into a typed array, and map an array to a
 * dictionary keyed by element index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.FileFormats
{
    public static class ArrayExtensions
    {
        public static T[] CastConvertible<T>(this Array array)
        {
            var t = array.GetType().GetElementType();
            // Elements are converted one by one only when the element type differs from T and is
            // IConvertible; otherwise the array is cast directly.
            if (t != typeof(T) && typeof(IConvertible).IsAssignableFrom(t))
            {
                return array.Cast<IConvertible>().Select(c => (T)c.ToType(typeof(T), null)).ToArray();
            }
            return (T[])array;
        }

        public static Dictionary<int, T> ToDictionary<T>(this T[] array)
        {
            return Enumerable.Range(0, array.Length).ToDictionary(i => i, x => array[x]);
        }
    }
}
