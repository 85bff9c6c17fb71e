/*
 * Accumulates exported element instances and materials keyed by ExportId, plus the decal cache,
 * and packages them into a RevitExportedWorld. ToExportedWorld places every cached instance under
 * one root definition and one root instance. The root instance carries the world transformation
 * and has both visibility flags set to true.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Revit.Plugin.Export
{
    public class ExportCache
    {
        public Dictionary<ExportId, ExportedModelInstance> Elements { get; } = new Dictionary<ExportId, ExportedModelInstance>();

        public Dictionary<ExportId, WorldGraphMaterial> Materials { get; } = new Dictionary<ExportId, WorldGraphMaterial>();

        public DecalCache Decals { get; set; }

        public RevitExportedWorld ToExportedWorld()
        {
            // The array is a snapshot, so instances added to Elements afterwards do not appear in
            // this world.
            var subInstances = Elements.Values.ToArray();

            var definition = new ExportedModelDefinition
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
                Definition = definition
            };

            // Decals is passed through by reference and is null if it was never assigned.
            return new RevitExportedWorld
            {
                Geometry = instance,
                Materials = new WorldGraphMaterials(Materials),
                Decals = Decals
            };
        }
    }
}
