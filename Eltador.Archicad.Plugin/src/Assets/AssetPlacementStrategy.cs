/*
 * Places an asset interactively through the host. It brings the app to the foreground on macOS,
 * then marshals and places the asset inside an undo scope on the CAD dispatcher. The host code is
 * mapped to a succeeded, canceled or failed result. On success, AssetPlaced is raised.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Cad.Assets;
using Eltador.Localization;
using Eltador.Threading;

namespace Eltador.Archicad.Plugin.Assets;

public class AssetPlacementStrategy : IAssetPlacementStrategy
{
    private readonly ICadDispatcher _dispatcher;
    private readonly IHostApi _hostApi;
    private readonly ILogger _logger;

    public string DisplayName => string.Empty;

    public string PlacementMode => null;

    public event EventHandler<AssetPlacedEventArgs> AssetPlaced;

    public AssetPlacementStrategy(
        ICadDispatcher dispatcher,
        IHostApi hostApi,
        ILogger logger)
    {
        _dispatcher = dispatcher;
        _hostApi = hostApi;
        _logger = logger;
    }

    public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
    {
        if (OperatingSystem.IsMacOS())
        {
            MacOsApplication.Activate();
        }

        // This value is assigned inside the dispatched callback and read after the await. If the
        // callback never runs, null is returned.
        AssetPlacementResult placementResult = null;
        await _dispatcher.InvokeAsync(() =>
        {
            return _hostApi.ACWAPI_ExecuteInUndoScope_Safe(Eltador.Localization.Archicad.Asset_Library_Placement, () =>
            {
                // The local function keeps the asset buffers pinned only for the duration of the
                // host call.
                var errorCode = PlaceAssetInternal();

                if (errorCode == HostApiErrCode.NoError)
                {
                    placementResult = AssetPlacementResult.CreateSucceeded(true);
                    // The event is raised inside the undo scope, before the scope is closed with
                    // NoError.
                    RaiseAssetPlacedEvent(asset);

                    return HostApiErrCode.NoError;
                }
                // A user cancel also discards the undo scope. It yields a Canceled result rather
                // than Failed, and nothing is logged.
                if (errorCode == HostApiErrCode.CancelledByUser)
                {
                    placementResult = AssetPlacementResult.CreateCanceled(true);

                    return HostApiErrCode.UndoCommandCancelled;
                }

                // Any other code fails the placement, logs the localized error body and discards
                // the undo scope.
                placementResult = AssetPlacementResult.CreateFailed(true, Eltador.Localization.Archicad.Asset_Placement_Error_Body);
                _logger.LogError(Eltador.Localization.Archicad.Asset_Placement_Error_Body);

                return HostApiErrCode.UndoCommandCancelled;

                HostApiErrCode PlaceAssetInternal()
                {
                    var assetData = AssetMarshaling.GetFromAsset(asset, out var cleanup);

                    try
                    {
                        return _hostApi.ELTADOR_PlaceAsset(ref assetData, parametricOptionsData);
                    }
                    finally
                    {
                        cleanup?.Invoke();
                    }
                }
            });
        }, DispatchSource.External);

        return placementResult;
    }

    private void RaiseAssetPlacedEvent(PlaceableAsset asset)
    {
        AssetPlaced?.Invoke(this, new AssetPlacedEventArgs
        {
            AssetId = asset.Id,
            AssetSource = asset.AssetSource,
            Strategy = this
        });
    }
}
