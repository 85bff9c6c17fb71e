using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// Passes a host struct whose layout is given by its [StructLayout]/[MarshalAs] attributes (inline arrays,
/// string pointers, Bool fields) to the source-generated imports: the struct is laid out into
/// <typeparamref name="TNative"/>, a blob of exactly the struct's native size, and read back from it.
/// </summary>
[CustomMarshaller(typeof(CustomMarshallerAttribute.GenericPlaceholder), MarshalMode.Default, typeof(LayoutMarshaller<,>))]
public static unsafe class LayoutMarshaller<T, TNative> where TNative : unmanaged
{
    public static TNative ConvertToUnmanaged(T managed)
    {
        TNative native = default;
        Marshal.StructureToPtr(managed!, (nint)(&native), false);
        return native;
    }

    public static T ConvertToManaged(TNative native) => Marshal.PtrToStructure<T>((nint)(&native))!;

    /// <summary>
    /// Frees the string buffers ConvertToUnmanaged allocated.
    /// </summary>
    public static void Free(TNative native) => Marshal.DestroyStructure<T>((nint)(&native));
}
