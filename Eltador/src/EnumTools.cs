/*
 * Converts ints to enum type T through a conversion delegate compiled once per T in the static
 * constructor, and lists T's defined values.
 */
using System.Linq.Expressions;

namespace Eltador;

public static class EnumTools<T> where T : Enum
{
    private static readonly Func<int, T> FromIntFunc;

    static EnumTools()
    {
        var p = Expression.Parameter(typeof(int));
        FromIntFunc = Expression.Lambda<Func<int, T>>(Expression.Convert(p, typeof(T)), p).Compile();
    }

    public static T FromInt(int value)
    {
        return FromIntFunc(value);
    }

    public static T[] GetValues()
    {
        return Enum.GetValues(typeof(T))
            .OfType<T>()
            .ToArray();
    }
}
