/*
 * Presents the host's asset features. It offers a single placement strategy, reports fixed
 * transformation capabilities, forwards the wrapped API's AssetPlaced events to its own
 * subscribers, and raises the open-library request as an async event.
 */
using Eltador.Cad.Assets;
using Eltador.Sollavex.Plugin.Api;
using System;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexAssets : ICadAssets
    {
        public event EventHandler<AsyncEventArgs> OpenAssetLibraryRequested;
        public event EventHandler<LinkAssetToFamilyEventArgs> LinkAssetToFamilyRequested;
        public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

        /// <summary>
        /// Each read returns a new capabilities object with arbitrary matrices, mirroring and
        /// non-uniform scaling enabled.
        /// </summary>
        public TransformationCapabilities AssetTransformationCapabilities => new TransformationCapabilities()
        {
            ArbitraryMatrix = true,
            Mirroring = true,
            NonUniformScaling = true
        };

        public IAssetPlacementStrategy[] PlacementStrategies { get; }

        public SollavexAssets(IAssetPlacementStrategy assetPlacementStrategy, IWrappedAssetApi wrappedAssetApi, ILogger logger)
        {
            PlacementStrategies = new IAssetPlacementStrategy[] { assetPlacementStrategy };

            // An exception from any subscriber is logged and then rethrown to the wrapped API that
            // raised the event.
            void OnAssetPlaced(object s, AssetPlacedEventArgs args)
            {
                try
                {
                    AssetPlaced?.Invoke(this, args);
                }
                catch (Exception exception)
                {
                    logger.LogException(exception);
                    throw;
                }
            }

            wrappedAssetApi.AssetPlaced += OnAssetPlaced;
        }

        public Task RaiseOpenAssetLibraryRequestedAsync()
        {
            return OpenAssetLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
