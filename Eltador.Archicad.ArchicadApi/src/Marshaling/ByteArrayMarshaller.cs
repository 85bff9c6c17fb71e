/*
 * One-way marshaller for byte arrays: native data arrives as an UnmanagedSpan<byte> and is copied
 * out by Demarshal, while converting a managed array to native always throws
 * NotSupportedException.
 */
using System.Runtime.InteropServices.Marshalling;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

[CustomMarshaller(typeof(byte[]), MarshalMode.Default, typeof(NativeToManaged))]
public static class ByteArrayMarshaller
{
    public static class NativeToManaged
    {
        public static byte[] ConvertToManaged(UnmanagedSpan<byte> unmanaged) => unmanaged.Demarshal();

        public static UnmanagedSpan<byte> ConvertToUnmanaged(byte[] managed) => throw new NotSupportedException();
    }
}
