/*
 * Applies a batch of create, modify and delete asset operations to the CAD model through a wrapped
 * asset API, all inside one undo scope. Each operation runs separately, and any exception it
 * raises becomes a failed result, so the rest of the batch still runs. Transforms are checked
 * against a scale limit, then converted by SollavexTransformationOperations into asset space with
 * the scaling split out before they reach the API. The undo scope is cancelled only when no
 * operation succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Geometry;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.Localization;
using PlaceableAsset = Eltador.Sollavex.Plugin.Models.PlaceableAsset;
using AssetScalingData = Eltador.Sollavex.Plugin.Api.Marshaling.AssetScalingData;

namespace Eltador.Sollavex.Plugin.Assets
{
  public class AssetOperationExecutor : IAssetOperationExecutor
  {
    /// <summary>
    /// This is the upper bound on the length of each of a transform's first three columns, which is
    /// the scale along that axis.
    /// </summary>
    private const double MaxScale = 10000000.0;
    private readonly IWrappedAssetApi _assetApi;
    private readonly IWrappedUndoApi _undoApi;

    public AssetOperationExecutor(IWrappedAssetApi assetApi, IWrappedUndoApi undoApi)
    {
      this._assetApi = assetApi;
      this._undoApi = undoApi;
    }

    /// <summary>
    /// Returns one result per operation, in input order. Progress receives the running count of
    /// processed operations, not a percentage. An empty array yields an empty result and a
    /// cancelled scope.
    /// </summary>
    public AssetOperationResult[] ExecuteAssetOperations(
      IProgress<int> progress,
      params ICadAssetOperation[] operations)
    {
      List<AssetOperationResult> results = new List<AssetOperationResult>();
      this._undoApi.ExecuteInUndoScope(Eltador.Localization.Assets.Modification_ModifyAssets_Title, () =>
      {
        foreach (ICadAssetOperation operation in operations)
        {
          results.Add(this.Execute(operation));
          progress?.Report(results.Count);
        }
        // If at least one operation succeeded, the scope ends with Ok and the changes stand, even
        // when other operations failed.
        return !results.Any<AssetOperationResult>(x => x.WasSuccessful) ? UndoResult.Cancel : UndoResult.Ok;
      });
      return results.ToArray();
    }

    /// <summary>
    /// Any exception from a handler becomes a failed result instead of propagating, including
    /// NotImplementedException for an unknown operation type.
    /// </summary>
    private AssetOperationResult Execute(ICadAssetOperation operation)
    {
      try
      {
        switch (operation)
        {
          case CreateOperation _:
            this.CreateAsset((CreateOperation) operation);
            break;
          case ModifyOperation _:
            this.ModifyAsset((ModifyOperation) operation);
            break;
          case DeleteOperation _:
            this.DeleteAsset((DeleteOperation) operation);
            break;
          default:
            throw new NotImplementedException();
        }
      }
      catch (Exception ex)
      {
        return AssetOperationResult.Exception(ex);
      }
      return AssetOperationResult.Success;
    }

    private void CreateAsset(CreateOperation createOperation)
    {
      PlaceableAsset placeableAsset = AssetConverter.ConvertPlaceableAsset(createOperation.Asset);
      // The check runs before the API call, so an oversized transform fails without anything being
      // created.
      this.ValidateTransform(createOperation.Transformation);
      (GlmSharp.dmat4 transformation, AssetScalingData scaling) = SollavexTransformationOperations.FromEltadorSpaceToVwAssetSpaceWithDecomposedScaling(createOperation.Transformation);
      AssetApiOperationResult result = this._assetApi.CreateAsset(placeableAsset, transformation, scaling, createOperation.ParametricOptionsData);
      // Guid.Empty is passed because a new asset has no object id yet. It appears only in the
      // NotFound, NotAnAsset and IsReadonly messages.
      AssetOperationExecutor.ValidateResult(result, Guid.Empty);
    }

    private void ValidateTransform(GlmSharp.dmat4 transformation)
    {
      // The test is strictly greater than. A column (2e7, 0, 0) is rejected, while a length of
      // exactly 1e7 passes.
      if (transformation.Column0.xyz.Length > MaxScale || transformation.Column1.xyz.Length > MaxScale || transformation.Column2.xyz.Length > MaxScale)
        throw new InvalidOperationException(string.Format("Requested scale exceeds the CADs scale factor limit of {0}\"", MaxScale));
    }

    private void ModifyAsset(ModifyOperation operation)
    {
      Guid assetObjectId = AssetOperationExecutor.GetAssetObjectId(operation.TreePath);
      // This is read before the modify call, so the top object of the hierarchy can have its
      // bounding box refreshed afterwards.
      Guid firstObjectIdInHierarchy = this.GetFirstObjectIdInHierarchy(operation.TreePath);
      this.ValidateTransform(operation.Transformation);
      (GlmSharp.dmat4 transformation, AssetScalingData scaling) = SollavexTransformationOperations.FromEltadorSpaceToVwAssetSpaceWithDecomposedScaling(operation.Transformation);
      // Multiplying by the inverse of the accumulated parent transform turns the requested
      // transform into one relative to the asset's parent. The modify call receives that relative
      // transform.
      GlmSharp.dmat4 localTransformation = this.GetParentTransform(operation.TreePath).Inverse * transformation;
      AssetApiOperationResult result = this._assetApi.ModifyAsset(assetObjectId, localTransformation, scaling, operation.ParametricOptionsData);
      AssetOperationExecutor.ValidateResult(result, assetObjectId);
      this.UpdateBoundingBox(firstObjectIdInHierarchy, assetObjectId);
    }

    private void DeleteAsset(DeleteOperation operation)
    {
      Guid assetObjectId = AssetOperationExecutor.GetAssetObjectId(operation.TreePath);
      Guid firstObjectIdInHierarchy = this.GetFirstObjectIdInHierarchy(operation.TreePath);
      AssetApiOperationResult result = this._assetApi.DeleteAsset(assetObjectId);
      AssetOperationExecutor.ValidateResult(result, assetObjectId);
      this.UpdateBoundingBox(firstObjectIdInHierarchy, assetObjectId);
    }

    private GlmSharp.dmat4 GetParentTransform(TreePath treePath)
    {
      // Multiplies the transforms of the hierarchy ids on the path from the root down, stopping at
      // the first Asset entry, so the asset itself and anything below it are left out. Entries
      // that are not HierarchyId are skipped. If the first hierarchy entry is the asset, the
      // result is identity.
      return treePath.PathFromRootToLeaf.Select<ExportId, object>(i => i.Id).OfType<HierarchyId>().TakeWhile<HierarchyId>(id => id.HierarchyType != HierarchyType.Asset).Aggregate<HierarchyId, GlmSharp.dmat4>(GlmSharp.dmat4.Identity, (current, proxyId) => current * this._assetApi.GetTransform(proxyId.Id));
    }

    private static Guid GetAssetObjectId(TreePath treePath)
    {
      HierarchyId hierarchyId = treePath.PathFromRootToLeaf.Select<ExportId, object>(eId => eId.Id).OfType<HierarchyId>().FirstOrDefault<HierarchyId>(v => v.HierarchyType == HierarchyType.Asset);
      // A path with no Asset entry is detected by equality with a default-constructed HierarchyId.
      if (hierarchyId.Equals(new HierarchyId()))
        throw new InvalidOperationException("No object in tree has an asset id.");
      return hierarchyId.Id;
    }

    private Guid GetFirstObjectIdInHierarchy(TreePath treePath)
    {
      // Uses the first hierarchy id from the root side. First throws if the path holds none, and
      // Execute turns that exception into a failed result.
      Guid objectId = treePath.PathFromRootToLeaf.Select<ExportId, object>(eId => eId.Id).OfType<HierarchyId>().First<HierarchyId>().Id;
      return this._assetApi.GetFirstObjectInHierarchy(objectId);
    }

    private void UpdateBoundingBox(Guid firstInHierarchy, Guid assetObjectId)
    {
      // Skipped when the asset is itself the first object of its hierarchy. Otherwise the
      // containing top object's bounding box is refreshed to reflect the change.
      if (!(firstInHierarchy != assetObjectId))
        return;
      this._assetApi.UpdateBoundingBox(firstInHierarchy);
    }

    /// <summary>
    /// Turns every result other than Ok into an exception, so Execute reports it as a failure.
    /// Unlisted values throw ArgumentOutOfRangeException.
    /// </summary>
    private static void ValidateResult(AssetApiOperationResult result, Guid objectId)
    {
      switch (result)
      {
        case AssetApiOperationResult.Ok:
          break;
        case AssetApiOperationResult.NotFound:
          throw new InvalidOperationException(string.Format("Object {0} doesn't exist.", objectId));
        case AssetApiOperationResult.NotAnAsset:
          throw new InvalidOperationException(string.Format("Object {0} isn't an asset.", objectId));
        case AssetApiOperationResult.IsReadonly:
          throw new InvalidOperationException(string.Format("Object {0} is read only.", objectId));
        case AssetApiOperationResult.CreateFailed:
          throw new InvalidOperationException("Object could not be created.");
        case AssetApiOperationResult.EmbedAssetDataFailed:
          throw new InvalidOperationException("Asset data could not be embedded to created asset.");
        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
