/*
 * Adapts one AssetPlacementStrategy to ICadAssets: it is the only entry in PlacementStrategies,
 * and its AssetPlaced events are re-raised from this object so subscribers never need the strategy
 * itself.
 */
namespace Eltador.Archicad.Plugin
{
    public class ArchicadAssets : ICadAssets
    {
        #region ICadAssets

        public IAssetPlacementStrategy[] PlacementStrategies { get; }
        /// <summary>
        /// Builds a new instance on each read, reporting mirroring and non-uniform scaling as
        /// supported.
        /// </summary>
        public TransformationCapabilities AssetTransformationCapabilities { get => new TransformationCapabilities() { Mirroring = true, NonUniformScaling = true }; }

        public event EventHandler<AssetPlacedEventArgs>? AssetPlaced;
        public event EventHandler<AsyncEventArgs>? OpenAssetLibraryRequested;
        public event EventHandler<FamilySelectionEventArgs>? FamilySelectionRequested;

        public ArchicadAssets(AssetPlacementStrategy assetPlacementStrategy)
        {
            PlacementStrategies = new[] { assetPlacementStrategy };
            // Re-raises with this object as sender and the strategy's event args passed on
            // unchanged.
            assetPlacementStrategy.AssetPlaced += (sender, args) =>
            {
                AssetPlaced?.Invoke(this, args);
            };
        }

        public async Task RequestOpenAssetLibraryAsync()
        {
            await OpenAssetLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        #endregion
    }
}
