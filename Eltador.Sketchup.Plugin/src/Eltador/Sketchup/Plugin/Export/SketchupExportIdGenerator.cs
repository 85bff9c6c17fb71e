/*
 * Maps entity, material and texture references to ExportIds built from their own ids within a
 * single document.
 */
using Eltador.Cad.ExportedWorld;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupExportIdGenerator : ISketchupExportIdGenerator
    {
        public ExportId Export (EntityId? id)
        {
            return new ExportId (id);
        }

        public ExportId Export (IMaterial material)
        {
            // A null material means inherit the parent's material, not an empty id.
            return material == null ? ExportId.UseParentMaterial : new ExportId (material.Id);
        }

        public ExportId Export (ITexture texture)
        {
            // A null texture yields an ExportId built from a null id.
            return new ExportId (texture?.Id);
        }
    }
}
