/*
 * Converts the unmanaged material write result into the managed WriteMaterialResult, copying the
 * import outcome and Guid unchanged and casting the unsigned library index to int inside an index
 * object.
 */
using System;
using Eltador.Archicad.ArchicadApi.Materials;

namespace Eltador.Archicad.ArchicadApi.Marshaling.Materials;

public struct WriteMaterialResult: IDemarshalable<ArchicadApi.Materials.WriteMaterialResult>
{
    public MaterialImportResult Result;
    public uint LibraryMaterialIndex;
    public Guid Guid;
    
    public ArchicadApi.Materials.WriteMaterialResult Demarshal()
    {
        return new ArchicadApi.Materials.WriteMaterialResult
        {
            Result = Result,
            Index = new() { Index = (int) LibraryMaterialIndex },
            Guid = Guid
        };
    }
}
