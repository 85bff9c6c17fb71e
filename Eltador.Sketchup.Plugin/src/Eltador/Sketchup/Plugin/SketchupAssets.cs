/*
 * Exposes SketchUp's asset features: a single placement strategy, full transformation support
 * including mirroring and non-uniform scaling, and events for asset placement and requests from
 * the asset library.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Assets;

namespace Eltador.Sketchup.Plugin
{
    public class SketchupAssets : ICadAssets
    {
        public IAssetPlacementStrategy[] PlacementStrategies { get; }

        /// <summary>
        /// A new capabilities object is built each time this property is read.
        /// </summary>
        public TransformationCapabilities AssetTransformationCapabilities => new TransformationCapabilities
        {
            ArbitraryMatrix = true,
            Mirroring = true,
            NonUniformScaling = true
        };

        public SketchupAssets(AssetPlacementStrategy assetPlacementStrategy)
        {
            PlacementStrategies = new IAssetPlacementStrategy[] { assetPlacementStrategy };

            // Placement events from the strategy are raised again with this object as the sender,
            // so subscribers never see the strategy itself.
            assetPlacementStrategy.AssetPlaced +=
                (sender, args) => AssetPlaced?.Invoke(this, args);
        }

        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        public event EventHandler<AsyncEventArgs> OpenAssetLibraryRequested;

        public event EventHandler<LinkAssetToFamilyEventArgs> LinkAssetToFamilyRequested;

        public async Task RequestOpenAssetLibraryAsync()
        {
            await OpenAssetLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
