namespace Eltador.Cad.Assets
{
    /// <summary>
    /// One way of the CAD to let the user place an asset, e.g. on a work plane or on a surface.
    /// </summary>
    public interface IAssetPlacementStrategy
    {
        /// <summary>
        /// Gets the name shown to the user for this strategy.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the id of the placement mode which this strategy implements.
        /// </summary>
        string PlacementMode { get; }

        /// <summary>
        /// Lets the user place the <paramref name="asset"/> in the CAD, with the given parametric
        /// options.
        /// </summary>
        Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData);
    }
}
