/*
 * Declares the disposable contract for placing assets interactively and for creating, modifying
 * and deleting them by object Guid. PlaceAsset returns nothing, and the AssetPlaced and
 * EndAssetPlacement events sit alongside it. CreateAsset, ModifyAsset and DeleteAsset each return
 * an AssetApiOperationResult. The same Guid key is used to read an object's transform, refresh its
 * bounding box and find the first object in its hierarchy.
 */
using System;
using Eltador.Cad.Assets;
using Eltador.Sollavex.Plugin.Models;
using AssetApiOperationResult = Eltador.Sollavex.Plugin.Api.Marshaling.AssetApiOperationResult;
using PlaceableAsset = Eltador.Sollavex.Plugin.Models.PlaceableAsset;

namespace Eltador.Sollavex.Plugin.Api;

public interface IAssetApi : IDisposable
{
    void PlaceAsset(PlaceableAsset asset, string parametricOptionsData);
    event EventHandler<EndPlacementEventArgs>? EndAssetPlacement;
    AssetApiOperationResult CreateAsset(PlaceableAsset asset, AssetModifyData modifyData);
    AssetApiOperationResult ModifyAsset(Guid objectId, AssetModifyData modifyData);
    AssetApiOperationResult DeleteAsset(Guid objectId);
    event EventHandler<AssetPlacedEventArgs>? AssetPlaced;
    GlmSharp.dmat4 GetTransform(Guid objectId);
    void UpdateBoundingBox(Guid objectId);
    Guid GetFirstObjectInHierarchy(Guid objectId);
}
