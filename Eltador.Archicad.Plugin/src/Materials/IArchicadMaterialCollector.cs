/*
 * Collects view and library materials together with their host indexes, re-reads single materials,
 * and counts materials that share a name.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials;

public interface IArchicadMaterialCollector
{
    /// <summary>
    /// Every argument is optional: a progress reporter, a nullable cancellation token, and an
    /// ExportId predicate for filtering.
    /// </summary>
    IList<(Material Material, LibraryMaterialIndex LibraryMaterialIndex)> CollectLibraryMaterials(
        IProgressReporter progressReporter = null,
        CancellationToken? cancellationToken = default, 
        Predicate<ExportId> filter = null);

    /// <summary>
    /// Accepts optional texture parsing settings in addition to the same progress, cancellation and
    /// filter options.
    /// </summary>
    IList<(Material Material, ViewMaterialIndex ViewMaterialIndex)> CollectViewMaterials(
        TextureParsingSettings parsingSettings = null,
        IProgressReporter progressReporter = null,
        CancellationToken? cancellationToken = default,
        Predicate<ExportId> filter = null);

    ArchicadMaterial ReadMaterial(ArchicadMaterial material);
    
    int GetDuplicateMaterialCount(string materialName);
}
