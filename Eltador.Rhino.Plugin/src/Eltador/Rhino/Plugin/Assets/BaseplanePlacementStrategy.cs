/*
 * Places an asset at one point that the user picks in a viewport, and is registered under the
 * placement type "Workplane". The pick and the instance creation both run inside the dispatcher's
 * InvokeAsync, and the outcome is mapped to a canceled, succeeded or failed placement result.
 */
namespace Eltador.Rhino.Plugin.Assets;

using System;
using System.Threading.Tasks;
using Cad.Assets;
using Localization;
using global::Rhino;
using global::Rhino.Input;
using global::Rhino.Input.Custom;

[Eltador.Assets.AssetPlacementType(BaseplanePlacementType)]
public class BaseplanePlacementStrategy : IAssetPlacementStrategy
{
    private const string BaseplanePlacementType = "Workplane";
    private readonly ICadDispatcher _dispatcher;

    public BaseplanePlacementStrategy(ICadDispatcher dispatcher)
    {
        _dispatcher = dispatcher;
    }

    public event EventHandler<AssetPlacedEventArgs>? AssetPlaced;

    public string DisplayName => Rhino.Assets_Placement_Baseplane;

    public string PlacementMode => BaseplanePlacementType;

    public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData)
    {
        return await _dispatcher.InvokeAsync(() =>
        {
            RhinoApp.SetCommandPrompt(Rhino.AssetPlacement_TargetPoint_HelpText);
            var getPoint = new GetPoint();
            // Passing true takes the point on mouse up.
            GetResult getResult = getPoint.Get(true);
            switch (getResult)
            {
                case GetResult.Cancel:
                    return AssetPlacementResult.CreateCanceled();
                case GetResult.Point:
                    var point = getPoint.Point();

                    AssetPlacementResult result = EltadorAssetManager.CreateAssetInstance(asset, point, parametricOptionsData);
                    // AssetPlaced fires only after a successful instance creation, so listeners
                    // never see failed placements.
                    if (!result.HasFailed)
                    {
                        AssetPlaced?.Invoke(
                            this,
                            new AssetPlacedEventArgs
                            { AssetId = asset.Id, AssetSource = asset.AssetSource, Strategy = this });
                    }

                    return result;
                // Any other outcome, such as an option or no input, becomes a failure whose
                // message names the returned GetResult.
                default:
                    return AssetPlacementResult.CreateFailed(
                        message: $"{nameof(GetPoint)}.{nameof(GetPoint.Get)} returned {getResult}");
            }
        });
    }
}
