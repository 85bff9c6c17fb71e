/*
 * Collects the view's materials once, at construction, and keeps them keyed by view material index
 * for lookup and for export as world-graph materials.
 */
using Eltador.Archicad.ArchicadApi.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Cad.Materials;

namespace Eltador.Archicad.Plugin.Materials;

public class ViewMaterialCache
{
    private readonly IDictionary<ViewMaterialIndex, Material> _materials;

    public ViewMaterialCache(TextureParsingSettings parsingSettings, IArchicadMaterialCollector materialCollector, ProgressReporter progressReporter, CancellationToken cancellationToken)
    {
        // ToDictionary throws if the collector returns two entries with the same index.
        _materials = materialCollector
            .CollectViewMaterials(parsingSettings, progressReporter, cancellationToken)
            .ToDictionary(m => m.ViewMaterialIndex, m => m.Material);
    }

    /// <summary>
    /// A missing index throws KeyNotFoundException.
    /// </summary>
    public Material this[ViewMaterialIndex index] => _materials[index];

    /// <summary>
    /// Two materials that produce the same export id make ToDictionary throw.
    /// </summary>
    public Dictionary<Eltador.Cad.ExportedWorld.ExportId, Eltador.Cad.ExportedWorld.WorldGraphMaterial> ToWorldGraphMaterials() =>
        _materials.ToDictionary(m => ArchicadMaterial.Identifier.CreateExportId(m.Value), m => new Eltador.Cad.ExportedWorld.WorldGraphMaterial { MainMaterial = m.Value });
}
