/*
 * Treats arrays as unordered sets: Equals builds a HashSet from one array and checks set equality,
 * while GetHashCode XORs element hashes so element order does not change it.
 */
using System.Collections.Generic;

namespace Eltador.Cad.ExportedWorld;

internal static class ArrayBySetComparer
{
    public static bool Equals<T>(T[] x, T[] y)
    {
        if (x == y)
            return true;

        return new HashSet<T>(x).SetEquals(y);
    }

    public static int GetHashCode<T>(T[] arr)
    {
        var h = 0;
        foreach (var obj in arr)
        {
            #pragma warning disable RS1024 // Compare symbols correctly - No economical way to avoid this here.
            h ^= obj.GetHashCode();
        }

        return h;
    }
}
