namespace Eltador.Cad.Assets
{
    /// <summary>
    /// The outcome of <see cref="IAssetPlacementStrategy.PlaceAssetAsync"/>. A canceled placement
    /// is not a failure.
    /// </summary>
    public sealed class AssetPlacementResult
    {
        private AssetPlacementResult(bool hasFailed, bool shouldReturnToAssetLibrary, string errorMessage)
        {
            HasFailed = hasFailed;
            ShouldReturnToAssetLibrary = shouldReturnToAssetLibrary;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Gets a value for whether the placement failed; <see cref="ErrorMessage"/> then tells why.
        /// </summary>
        public bool HasFailed { get; }

        /// <summary>
        /// Gets a value for whether the asset library is to be shown again after the placement.
        /// </summary>
        public bool ShouldReturnToAssetLibrary { get; }

        /// <summary>
        /// Gets the reason of a failed placement; null otherwise.
        /// </summary>
        public string ErrorMessage { get; }

        public static AssetPlacementResult CreateSucceeded(bool shouldReturnToAssetLibrary = true) =>
            new(false, shouldReturnToAssetLibrary, null);

        public static AssetPlacementResult CreateCanceled(bool shouldReturnToAssetLibrary = true) =>
            new(false, shouldReturnToAssetLibrary, null);

        public static AssetPlacementResult CreateFailed(bool shouldReturnToAssetLibrary = true, string message = null) =>
            new(true, shouldReturnToAssetLibrary, message ?? string.Empty);
    }
}
