using System;
using Eltador.Cad.Assets;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// The asset at the end of an asset's chain: which Eltador asset it is and its options.
    /// </summary>
    public record AssetObject : HierarchyObject
    {
        public AssetObject(HierarchyObject hierarchyObject) : base(hierarchyObject)
        {
        }

        public Guid AssetId { get; init; }
        public AssetSourceType SourceType { get; init; }
        public string ParametricOptionsData { get; init; }
    }
}
