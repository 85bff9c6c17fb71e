namespace Eltador.Cad.Assets
{
    /// <summary>
    /// API interface for placing and linking assets in the CAD.
    /// </summary>
    public interface ICadAssets
    {
        /// <summary>
        /// Gets the ways the CAD offers to place an asset.
        /// </summary>
        IAssetPlacementStrategy[] PlacementStrategies { get; }

        /// <summary>
        /// Gets the transformations the CAD can apply to placed assets.
        /// </summary>
        TransformationCapabilities AssetTransformationCapabilities { get; }

        /// <summary>
        /// Raised when an asset has been placed in the CAD.
        /// </summary>
        event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        /// <summary>
        /// Raised when a CAD command asks Eltador to open the asset library.
        /// </summary>
        event EventHandler<AsyncEventArgs> OpenAssetLibraryRequested;

        /// <summary>
        /// Raised when the CAD asks which family an asset is to be linked to.
        /// </summary>
        event EventHandler<LinkAssetToFamilyEventArgs> LinkAssetToFamilyRequested;
    }
}
