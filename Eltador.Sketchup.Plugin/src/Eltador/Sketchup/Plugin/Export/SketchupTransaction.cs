/*
 * Holds the model, the geometry, material and layer changes gathered for one transaction, and
 * flags for undo/redo and a removed definition.
 */
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupTransaction
    {
        public IModel Model { get; set; }

        public ChangedGeometry Geometry { get; } = new();
        public ChangedMaterials Materials { get; } = new();
        public ChangedLayers Layers { get; } = new();

        public bool IsUndoRedo { get; set; }
        public bool HasRemovedDefinition { get; set; }
    }
}
