using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.Sollavex.Plugin.Api.Marshaling;

/// <summary>
/// Represents a native array that will be read and unmarshaled from the C# side.
/// <br/> In a managed memory context this would be called an enumerable with <see cref="UnmanagedSpanExtensions"/>.
/// </summary>
/// <typeparam name="T">The unmanaged data type the underlying buffer holds.</typeparam>
[StructLayout(LayoutKind.Sequential)]
public readonly unsafe struct UnmanagedSpan<T> where T : unmanaged
{
    /// <summary>
    /// An element count, not a byte count.
    /// </summary>
    public readonly ulong Size;
    public readonly T* Data;

    public UnmanagedSpan(T* data, ulong size)
    {
        Size = size;
        Data = data;
    }

    /// <summary>
    /// The checked cast throws on a negative size, for example from -1 string lengths.
    /// </summary>
    public UnmanagedSpan(T* data, long size)
    {
        Size = checked((ulong)size);
        Data = data;
    }
}

public static class UnmanagedSpanExtensions
{
    /// <summary>
    /// Throws OverflowException when Size exceeds int.MaxValue; it reads Size UTF-16 code units
    /// with no terminator.
    /// </summary>
    public static unsafe string GetString(this in UnmanagedSpan<char> span) => new(span.Data, 0, checked((int)span.Size));
    public static unsafe string GetString(this in UnmanagedSpan<byte> span) => Encoding.UTF8.GetString(span.Data, checked((int)span.Size));
    
    /// <summary> Converts to a managed array, while applying a mapping to each entry. </summary>
    public static unsafe TNew[] ToArray<T, TNew>(this in UnmanagedSpan<T> span, Func<T, TNew> mapping) where T : unmanaged
    {
        // A size of zero yields an empty array, and Data is never read.
        var array = new TNew[span.Size];
        for (var i = 0ul; i < span.Size; ++i)
        {
            // Maps each element while native memory is still valid; the result keeps no pointer
            // into it.
            array[i] = mapping(*(span.Data + i));
        }

        return array;
    }

    /// <summary> Converts to a managed array by copying all the entries. </summary>
    public static unsafe T[] ToArray<T>(this in UnmanagedSpan<T> span) where T : unmanaged
    {
        var array = new T[span.Size];
        for (var i = 0ul; i < span.Size; ++i)
        {
            array[i] = *(span.Data + i);
        }

        return array;
    }
}
