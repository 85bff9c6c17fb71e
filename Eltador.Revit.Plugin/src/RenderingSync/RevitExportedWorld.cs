/*
 * Extends ExportedWorld with a settable DecalCache property.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Materials.Textures;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public class RevitExportedWorld : ExportedWorld
    {
        public DecalCache Decals { get; set; }
    }
}
