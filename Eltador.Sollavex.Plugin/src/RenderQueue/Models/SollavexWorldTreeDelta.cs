/*
 * Lists what changed in the scene's world tree as added, removed or modified arrays of objects,
 * transforms, object materials, tessellations, materials, lights and asset hierarchies. HasChanges
 * reports whether the delta holds anything at all.
 */
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public class SollavexWorldTreeDelta
    {
        public SollavexObject[] ObjectsAdded { get; init; }

        public VgsId[] ObjectsRemoved { get; init; }

        public SollavexObjectTransformModified[] ObjectsTransformChanged { get; init; }

        public SollavexObjectMaterialsModified[] ObjectsMaterialChanged { get; init; }

        public Tessellation[] TessellationAdded { get; init; }

        public VgsId[] TessellationRemoved { get; init; }

        public RenderQueueMaterial[] MaterialsAdded { get; init; }

        public VgsId[] MaterialsRemoved { get; init; }

        public SollavexLightBase[] LightsAdded { get; init; }

        public VgsId[] LightsRemoved { get; init; }

        public AssetHierarchy[] AssetsAdded { get; init; }

        public AssetHierarchy[] AssetsModified { get; init; }

        public AssetHierarchy[] AssetsRemoved { get; init; }

        /// <summary>
        /// Returns true as soon as any of the thirteen arrays is non-empty. For example, if only
        /// LightsRemoved holds an id, nine checks fail, the tenth succeeds and the asset arrays are
        /// never read. A null array reached in the chain throws NullReferenceException, so empty
        /// arrays must stand for no change.
        /// </summary>
        public bool HasChanges() =>
            this.ObjectsAdded.Length != 0 ||
            this.ObjectsRemoved.Length != 0 ||
            this.ObjectsTransformChanged.Length != 0 ||
            this.ObjectsMaterialChanged.Length != 0 ||
            this.TessellationAdded.Length != 0 ||
            this.TessellationRemoved.Length != 0 ||
            this.MaterialsAdded.Length != 0 || 
            this.MaterialsRemoved.Length != 0 ||
            this.LightsAdded.Length != 0 || 
            this.LightsRemoved.Length != 0 ||
            this.AssetsAdded.Length != 0 || 
            this.AssetsModified.Length != 0 ||
            this.AssetsRemoved.Length != 0;
    }
}
