using System;
using Eltador.Cad.Assets;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// An asset to place or create in the host, its placeholder mesh already in host space.
    /// </summary>
    public class PlaceableAsset
    {
        public required Guid Id { get; init; }
        public required AssetSourceType AssetSource { get; init; }
        public required string Name { get; init; }
        public required vec3[] VerticesInVwSpace { get; init; }
        public required int[] TriangleIndices { get; init; }
    }
}
