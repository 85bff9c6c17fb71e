/*
 * Parses the whole document into an exported model tree. It takes an export cache and a view
 * material cache and returns the tree together with a cache. It also tests whether an element type
 * is visible.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry;

public interface IArchicadGeometryParser
{
    bool IsVisible(API_ElemTypeID type);

    (ExportedModelInstance, ArchicadExportCache) ParseCompleteDocument(
        ArchicadExportCache exportCache,
        ViewMaterialCache viewMaterialCache,
        IProgressReporter progressReporter,
        CancellationToken cancellationToken);
}
