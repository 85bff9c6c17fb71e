/*
 * An exported world that also carries a cache of decals collected during Revit export.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Export.EventHandling;
using GlmSharp;

namespace Eltador.Revit.Plugin.Export
{
    public class RevitExportedWorld : ExportedWorld
    {
        public DecalCache Decals { get; set; }
    }
}
