using Eltador.Cad.Assets;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Assets;
using Eltador.Sollavex.Plugin.Models;
using System;
using System.Threading.Tasks;
using Eltador.Sollavex.Plugin.Dispatching;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// Turns one host asset placement into an awaitable result; only one placement is pending at a
    /// time, and a newer request cancels the older one.
    /// </summary>
    public class AssetPlacementStrategy : IAssetPlacementStrategy
    {
        private readonly IWrappedAssetApi _assetApi;
        private readonly ICadDispatcher _cadDispatcher;
        private TaskCompletionSource<AssetPlacementResult> _completionSource;

        public string DisplayName => string.Empty;

        /// <summary>
        /// The host has one placement of its own, so no mode id is named.
        /// </summary>
        public string PlacementMode => null;

        public AssetPlacementStrategy(IWrappedAssetApi assetApi, ICadDispatcher cadDispatcher)
        {
            _assetApi = assetApi;
            _cadDispatcher = cadDispatcher;
            _assetApi.EndAssetPlacement += OnEndAssetPlacement;
        }

        private void OnEndAssetPlacement(object sender, EndPlacementEventArgs args)
        {
            AssetPlacementResult result;
            if (args.IsPlacementSuccessful)
            {
                result = AssetPlacementResult.CreateSucceeded(true);
            }
            else
            {
                result = AssetPlacementResult.CreateCanceled(true);
            }

            // The completion source is created before the dispatched PlaceAsset call, so an end
            // event raised during that call still finds it; an event with none pending is ignored.
            var completionSource = _completionSource;
            _completionSource = null;
            completionSource?.TrySetResult(result);
        }

        public async Task<AssetPlacementResult> PlaceAssetAsync(Eltador.Cad.Assets.PlaceableAsset asset, string parametricOptionsData)
        {
            // A placement still pending is resolved as canceled with false, so its awaiting caller
            // finishes before the new placement starts.
            _completionSource?.TrySetResult(AssetPlacementResult.CreateCanceled(false));
            var completionSource = new TaskCompletionSource<AssetPlacementResult>();
            _completionSource = completionSource;

            await _cadDispatcher.InvokeOnAnyDocumentAsync(() =>
            {
                var vwAsset = AssetConverter.ConvertPlaceableAsset(asset);

                _assetApi.PlaceAsset(vwAsset, parametricOptionsData);
            });

            return await completionSource.Task;
        }
    }
}
