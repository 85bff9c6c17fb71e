/*
 * Converts a native write-material result into the managed WriteMaterialResult, in that direction
 * only; ConvertToUnmanaged throws NotSupportedException.
 */
using System.Runtime.InteropServices.Marshalling;
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.ArchicadApi.Materials;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials;

[CustomMarshaller(typeof(Archicad.ArchicadApi.Materials.WriteMaterialResult), MarshalMode.Default, typeof(NativeToManaged))]
public static class WriteMaterialResultMarshaller
{
    /// <summary>
    /// The private fields are never assigned in managed code and take their values from native
    /// memory, so their order and types define the layout that is read.
    /// </summary>
    public readonly struct WriteMaterialResult : IDemarshalable<Archicad.ArchicadApi.Materials.WriteMaterialResult>
    {
        private readonly MaterialImportResult Result;
        private readonly uint LibraryMaterialIndex;
        private readonly Guid Guid;

        /// <summary>
        /// The unsigned LibraryMaterialIndex is cast to int and wrapped in a LibraryMaterialIndex;
        /// Result and Guid are copied as they are.
        /// </summary>
        public Archicad.ArchicadApi.Materials.WriteMaterialResult Demarshal() => new()
        {
            Result = Result,
            Index = new LibraryMaterialIndex
            {
                Index = (int) LibraryMaterialIndex
            },
            Guid = Guid
        };
    }

    public static class NativeToManaged
    {
        public static Archicad.ArchicadApi.Materials.WriteMaterialResult ConvertToManaged(WriteMaterialResult unmanaged) => unmanaged.Demarshal();

        public static WriteMaterialResult ConvertToUnmanaged(Archicad.ArchicadApi.Materials.WriteMaterialResult managed) => throw new NotSupportedException();
    }
}
