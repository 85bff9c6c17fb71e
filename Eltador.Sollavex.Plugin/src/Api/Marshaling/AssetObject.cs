/*
 * Carries an asset's id, source type and hierarchy entry across interop and turns them into the
 * render-queue asset model, whose base data comes from HierarchyObject.Unmarshal.
 */
using System;
using Eltador.Cad.Assets;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct AssetObject
    {
        public readonly Guid AssetId;
        public readonly AssetSourceType SourceType;
        public readonly HierarchyObject HierarchyObject;

        public AssetObject(Guid assetId, AssetSourceType sourceType, HierarchyObject hierarchyObject)
        {
            AssetId = assetId;
            SourceType = sourceType;
            HierarchyObject = hierarchyObject;
        }

        /// <summary>
        /// The parametric options string is not stored in the struct, so the caller supplies it at
        /// unmarshal time.
        /// </summary>
        public RenderQueue.Models.AssetObject Unmarshal(string parametricOptionsData) => new(HierarchyObject.Unmarshal())
        {
            AssetId = AssetId,
            SourceType = SourceType,
            ParametricOptionsData = parametricOptionsData
        };
    }
}
