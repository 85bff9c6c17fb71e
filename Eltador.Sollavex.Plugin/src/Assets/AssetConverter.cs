/*
 * Builds the plugin's placeable-asset model from a CAD asset. Id, source, name and triangle
 * indices are copied as they are, and each vertex goes through the asset placement compensation.
 */
using System.Linq;
using Eltador.Cad.Assets;
using Eltador.Sollavex.Plugin.Geometry;
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.Assets
{
    public static class AssetConverter
    {
        public static Models.PlaceableAsset ConvertPlaceableAsset(Cad.Assets.PlaceableAsset asset) =>
            new Models.PlaceableAsset()
            {
                Id = asset.Id,
                AssetSource = asset.AssetSource,
                Name = asset.Name,
                VerticesInVwSpace = GetVerticesInSollavexSpace(asset.Points),
                TriangleIndices = asset.TriangleIndices
            };

        private static vec3[] GetVerticesInSollavexSpace(vec3[] placeholderVertices)
        {
            // Select keeps vertex order and count, so the copied TriangleIndices still refer to
            // the right vertices. An empty array gives an empty array.
            return placeholderVertices.Select(SollavexTransformationOperations.ApplyAssetPlacementCompensation).ToArray();
        }
    }
}
