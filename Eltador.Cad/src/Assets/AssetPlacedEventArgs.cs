namespace Eltador.Cad.Assets
{
    /// <summary>
    /// Provides data for the <see cref="ICadAssets.AssetPlaced" /> event.
    /// </summary>
    public sealed class AssetPlacedEventArgs : AsyncEventArgs
    {
        public required Guid AssetId { get; init; }
        public required AssetSourceType AssetSource { get; init; }

        /// <summary>
        /// Gets the strategy which placed the asset.
        /// </summary>
        public IAssetPlacementStrategy Strategy { get; init; }
    }
}
