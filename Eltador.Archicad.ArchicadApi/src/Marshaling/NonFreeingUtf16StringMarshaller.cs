using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// Reads a UTF-16 string the host owns: the text is copied and the buffer is left to the host,
/// which frees it through the call's <see cref="CleanupMethod"/>.
/// </summary>
[CustomMarshaller(typeof(string), MarshalMode.ElementOut, typeof(NonFreeingUtf16StringMarshaller))]
[CustomMarshaller(typeof(string), MarshalMode.ManagedToUnmanagedOut, typeof(NonFreeingUtf16StringMarshaller))]
public static class NonFreeingUtf16StringMarshaller
{
    public static string ConvertToManaged(nint unmanaged) => Marshal.PtrToStringUni(unmanaged);

    public static nint ConvertToUnmanaged(string managed) => throw new NotSupportedException();
}
