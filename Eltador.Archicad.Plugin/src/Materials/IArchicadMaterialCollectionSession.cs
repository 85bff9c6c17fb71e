/*
 * Session contract for collecting view and library materials, each paired with its host index and
 * cancellable by token. It also re-reads a single material and counts the materials that share a
 * name.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials;

public interface IArchicadMaterialCollectionSession
{
    IList<(Material Material, ViewMaterialIndex ViewMaterialIndex)> CollectViewMaterials(CancellationToken cancellationToken);
    IList<(Material Material, LibraryMaterialIndex LibraryMaterialIndex)> CollectLibraryMaterials(CancellationToken cancellationToken);

    ArchicadMaterial ReadMaterial(ArchicadMaterial cadMaterial);
    
    int GetDuplicateMaterialCount(string materialName);
}
