/*
 * Checks element-type visibility and parses the whole document into one model instance, returning
 * the GenId cache alongside it while reporting progress.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Export;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.Geometry
{
    public interface IArchicadGeometryParser
    {
        bool IsVisible(API_ElemTypeID type);
        (ExportedModelInstance instance, ArchicadGenIdCache genIdCache) ParseCompleteDocument(ArchicadGenIdCache genIdCache, ProgressReporter progressReporter);
    }
}
