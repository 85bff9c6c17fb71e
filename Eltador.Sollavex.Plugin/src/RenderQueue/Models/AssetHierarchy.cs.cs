/*
 * Holds one asset instance's path through a hierarchy as a single array whose last element is the
 * asset itself, with the containing layer kept apart. Both public constructors keep that order;
 * the second first converts marshaled objects and hands the parametric options text only to the
 * asset.
 */
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    public record AssetHierarchy
    {
        public VgsId AssetInstanceId
        {
            get;
            init;
        }

        public HierarchyObject LayerObject
        {
            get;
            init;
        }

        public HierarchyObject[] HierarchyWithAsset
        {
            get;
            init;
        }

        /// <summary>
        /// Reads index ^1, the element both public constructors place last.
        /// </summary>
        public AssetObject AssetObject => (AssetObject)HierarchyWithAsset[^1];

        /// <summary>
        /// Drops only the final element, so a chain of four entries yields its first three.
        /// </summary>
        public System.Collections.Generic.IEnumerable<HierarchyObject> HierarchyWithoutAsset => HierarchyWithAsset.Take(HierarchyWithAsset.Length - 1);

        /// <summary>
        /// A new ExportId is built from AssetInstanceId on every read.
        /// </summary>
        public ExportId AssetInstanceExportId => new(AssetInstanceId);

        internal AssetHierarchy()
        {
        }

        public AssetHierarchy(VgsId assetInstanceId, HierarchyObject layerObject, HierarchyObject[] hierarchy, AssetObject assetObject)
        {
            AssetInstanceId = assetInstanceId;
            LayerObject = layerObject;
            // The asset goes after the given chain, keeping it as the final element.
            HierarchyWithAsset = [.. hierarchy, assetObject];
        }

        public AssetHierarchy(VgsId assetInstanceId, Eltador.Sollavex.Plugin.Api.Marshaling.HierarchyObject layerObject, Eltador.Sollavex.Plugin.Api.Marshaling.HierarchyObject[] hierarchy, Eltador.Sollavex.Plugin.Api.Marshaling.AssetObject assetObject, string parametricOptionsData)
        {
            AssetInstanceId = assetInstanceId;
            LayerObject = layerObject.Unmarshal();
            HierarchyWithAsset = hierarchy
                .Select(h => h.Unmarshal())
                .Concat([
                    assetObject.Unmarshal(parametricOptionsData)
                ]).ToArray();
        }
    }
}
