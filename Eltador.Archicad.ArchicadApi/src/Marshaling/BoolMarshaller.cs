using System.Runtime.InteropServices.Marshalling;
using Eltador.Marshaling;

namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// Passes <see cref="Bool"/> as its one native byte (the source generator cannot see into a struct of another assembly).
/// </summary>
[CustomMarshaller(typeof(Bool), MarshalMode.Default, typeof(BoolMarshaller))]
public static class BoolMarshaller
{
    public static byte ConvertToUnmanaged(Bool managed) => managed ? (byte)1 : (byte)0;

    public static Bool ConvertToManaged(byte unmanaged) => new(unmanaged);
}
