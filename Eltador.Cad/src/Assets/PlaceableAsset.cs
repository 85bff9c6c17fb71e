using GlmSharp;

namespace Eltador.Cad.Assets
{
    /// <summary>
    /// An asset handed to an <see cref="IAssetPlacementStrategy"/>, with the outline mesh the CAD
    /// shows while placing it.
    /// </summary>
    public sealed class PlaceableAsset
    {
        public required Guid Id { get; init; }
        public required AssetSourceType AssetSource { get; init; }
        public required string Name { get; init; }

        /// <summary>
        /// Gets the points of the outline mesh.
        /// </summary>
        public required vec3[] Points { get; init; }

        /// <summary>
        /// Gets the triangles of the outline mesh, three indices into <see cref="Points"/> each.
        /// </summary>
        public required int[] TriangleIndices { get; init; }
    }
}
