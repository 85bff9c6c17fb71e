/*
 * Carries an IAssetPlacementStrategy over a remote connection. RemoteAssetPlacementStrategy is a
 * proxy: PlaceAssetAsync writes the asset and options under the PlaceAsset id and reads back an
 * AssetPlacementResult. OnPlaceAssetAsync does the reverse for a real strategy: it reads those
 * values, calls the strategy and writes the result. Configure binds both sides to their ids.
 */
using Eltador.Cad.Assets;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

public class RemoteAssetPlacementStrategy : RemoteProxy<IAssetPlacementStrategy>, IAssetPlacementStrategy {

    public string DisplayName { get; init; }
    public string PlacementMode { get; init; }

    public async Task<AssetPlacementResult> PlaceAssetAsync(PlaceableAsset asset, string parametricOptionsData) {
        using var call = InitializeMethodCall(MethodIds.Cad_AssetPlacementStrategy_PlaceAsset);
        {
            call.Request.Write(asset);

            // A null options string is sent as empty, so the handler's ReadString gets "" and
            // never null.
            call.Request.Write(parametricOptionsData ?? string.Empty);
        }
        return (await call.CallAsync()).ReadAssetPlacementResult();
    }

    private static async Task OnPlaceAssetAsync(IAssetPlacementStrategy target, RemoteBinaryReader request, RemoteBinaryWriter response) {
        var asset = request.ReadPlaceableAsset();

        var parametricOptionsData = request.ReadString();

        var result = await target.PlaceAssetAsync(asset, parametricOptionsData);
        {
            response.Write(result);
        }
    }

    public static void Configure(IRemoteLogicConfigurator logic) {
        // The factory writer and reader both handle DisplayName then PlacementMode as nullable
        // strings. That order must match on both sides, as must PlaceAssetAsync's writes and
        // OnPlaceAssetAsync's reads.
        logic.DefineType<IAssetPlacementStrategy, RemoteAssetPlacementStrategy>(false)
            .Factory(MethodIds.Cad_AssetPlacementStrategy_Initialize, (response, target) => {
                response.WriteNullableString(target.DisplayName);

                response.WriteNullableString(target.PlacementMode);

            }, async request => {
                string displayName = request.ReadNullableString();

                string placementMode = request.ReadNullableString();

                return new RemoteAssetPlacementStrategy { DisplayName = displayName, PlacementMode = placementMode };
            })
            .Method(MethodIds.Cad_AssetPlacementStrategy_PlaceAsset, OnPlaceAssetAsync);
    }

}
