using System.Runtime.InteropServices;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// A native array handed over by the host: element count and pointer to the first element.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public readonly unsafe struct UnmanagedSpan<T> : IDemarshalable<T[]> where T : unmanaged
{
    public readonly ulong Size;
    public readonly T* Data;

    public UnmanagedSpan(T* data, ulong size)
    {
        Data = data;
        Size = size;
    }

    /// <summary>
    /// Copies the elements; a null pointer means no array and gives null.
    /// </summary>
    public T[] Demarshal() => Data == null ? null : new ReadOnlySpan<T>(Data, checked((int)Size)).ToArray();
}
