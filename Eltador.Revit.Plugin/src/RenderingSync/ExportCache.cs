/*
 * Gathers exported element instances, materials and decals, then builds one world from them: all
 * cached elements become children of a single root definition, which a root instance places using
 * the world transformation.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.Revit.Plugin.RenderingSync.Geometry;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public class ExportCache
    {
        /// <summary>
        /// Keyed by ExportId, so each id maps to at most one instance.
        /// </summary>
        public Dictionary<ExportId, ExportedModelInstance> Elements { get; } =
            new Dictionary<ExportId, ExportedModelInstance>();

        public Dictionary<ExportId, WorldGraphMaterial> Materials { get; } =
            new Dictionary<ExportId, WorldGraphMaterial>();

        public DecalCache Decals { get; set; }

        public RevitExportedWorld ToExportedWorld()
        {
            // ToArray copies the current values, so later changes to Elements do not reach this
            // world.
            var subInstances = Elements.Values.ToArray();
            var def = new ExportedModelDefinition
            {
                Id = ExportId.SpecialRootDefinition,
                SubInstances = subInstances
            };

            var instance = new ExportedModelInstance
            {
                Id = ExportId.SpecialRootInstance,
                IsVisible = true,
                IsLayerVisible = true,
                Transformation = RevitGeometryParser.WorldTransformation,
                Definition = def
            };

            // Decals is passed through unchanged and stays null if it was never assigned.
            return new RevitExportedWorld
            {
                Geometry = instance,
                Materials = new WorldGraphMaterials(Materials),
                Decals = Decals
            };
        }
    }
}
