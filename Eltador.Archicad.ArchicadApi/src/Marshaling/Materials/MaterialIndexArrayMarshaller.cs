/*
 * Connects the two material index array types to MaterialIndexArray, for native-to-managed
 * conversion only. Each nested class casts the unmanaged value to the IDemarshalable interface for
 * its element type, which selects the matching explicit Demarshal. The ConvertToUnmanaged methods
 * throw NotSupportedException.
 */
using System.Runtime.InteropServices.Marshalling;
using Eltador.Archicad.ArchicadApi.Marshaling.Materials;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials;

[CustomMarshaller(typeof(Archicad.ArchicadApi.Materials.LibraryMaterialIndex[]), MarshalMode.Default, typeof(NativeToManagedLibrary))]
[CustomMarshaller(typeof(Archicad.ArchicadApi.Materials.ViewMaterialIndex[]), MarshalMode.Default, typeof(NativeToManagedView))]
public static class MaterialIndexArrayMarshaller
{
    public static class NativeToManagedLibrary
    {
        /// <summary>
        /// The cast is needed because both Demarshal implementations are explicit and cannot be
        /// called on the struct directly.
        /// </summary>
        public static Archicad.ArchicadApi.Materials.LibraryMaterialIndex[] ConvertToManaged(MaterialIndexArray unmanaged) =>
            ((IDemarshalable<Archicad.ArchicadApi.Materials.LibraryMaterialIndex[]>) unmanaged).Demarshal();

        public static MaterialIndexArray ConvertToUnmanaged(Archicad.ArchicadApi.Materials.LibraryMaterialIndex[] managed) => throw new NotSupportedException();
    }

    public static class NativeToManagedView
    {
        public static Archicad.ArchicadApi.Materials.ViewMaterialIndex[] ConvertToManaged(MaterialIndexArray unmanaged) =>
            ((IDemarshalable<Archicad.ArchicadApi.Materials.ViewMaterialIndex[]>) unmanaged).Demarshal();

        public static MaterialIndexArray ConvertToUnmanaged(Archicad.ArchicadApi.Materials.ViewMaterialIndex[] managed) => throw new NotSupportedException();
    }
}
