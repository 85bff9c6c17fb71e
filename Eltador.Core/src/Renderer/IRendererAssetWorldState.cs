/*
 * Keeps a registry of models and instances that are grouped by type. Asset models are keyed by
 * AssetModelKey and RPC replacement models by int. Model instances carry a dmat4 transform and a
 * read-only flag, and placeholder models have their own instances. Lookups follow the Try pattern
 * with out values, single-item removals return bool, and bulk clears return nothing.
 * BeginEditingScope hands out an IDisposable for grouping edits.
 */
using System;
using System.Collections.Generic;

using Eltador.Assets;
using Eltador.RendererApi;
using Eltador.RendererAssetLibrary;
using Eltador.WorldTransfer;

using GlmSharp;

namespace Eltador.Renderer
{
    public interface IRendererAssetWorldState
    {
        /// <summary>
        /// Returns an IDisposable, so a batch of edits can sit inside one using block.
        /// </summary>
        IDisposable BeginEditingScope();

        IEnumerable<AssetModelKey> GetSentAssetsIdsForSourceType(AssetSourceType sourceType);

        /// <summary>
        /// Returns uint instance ids for a uint model id and a SceneEntityType.
        /// </summary>
        IEnumerable<uint> GetInstanceIds(uint modelId, SceneEntityType type);

        // Asset models
        void AddModel(SentAssetModel model);

        /// <summary>
        /// Takes a SentModel rather than a SentAssetModel, and is removed later by int id through
        /// RemoveRpcReplacementModel instead of by AssetModelKey.
        /// </summary>
        void AddRpcReplacementModel(SentModel model);

        bool TryGetModel(AssetModelKey key, out SentAssetModel model);

        /// <summary>
        /// The source is qualified as Cad.Assets.AssetSourceType, which resolves to
        /// Eltador.Cad.Assets from this namespace and may differ from the unqualified
        /// AssetSourceType above. One Guid can yield several models, hence the collection.
        /// </summary>
        bool TryGetModels(Guid id, Cad.Assets.AssetSourceType source, out ICollection<SentAssetModel> models);

        bool RemoveModel(AssetModelKey key);

        bool RemoveRpcReplacementModel(int id);

        /// <summary>
        /// Returns int ids, while GetInstanceIds and GetAssetVariantIdForModel take uint model ids.
        /// </summary>
        IEnumerable<int> GetUnusedModelIds();

        void RemoveUnusedModels();

        /// <summary>
        /// ClearAllModels, ClearAllAssetInstances and ClearAllPlaceholderModels are three separate
        /// calls.
        /// </summary>
        void ClearAllModels();

        void UnpinAllModels();

        // Asset model instances
        void AddAssetInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly);

        /// <summary>
        /// Same shape as AddAssetInstance: an instance, a dmat4 transformation and a read-only
        /// flag.
        /// </summary>
        void AddRpcReplacementAssetInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly);

        // Asset instances:
        bool TryGetAssetInstance(RendererInstanceId instance, out (SentModelInstance, dmat4 transformation) data);

        bool TryGetPlaceholderTransform(RendererInstanceId instanceId, out dmat4 transformation);

        bool RemoveAssetInstance(RendererInstanceId instance);

        bool IsAssetInstanceReadOnly(RendererInstanceId instanceId);

        void ClearAllAssetInstances();

        void AddPlaceholderModel(AssetModelKey assetModelKey, PlaceholderModel placeholderModel);

        /// <summary>
        /// The two overloads look up a placeholder model either by asset key or by renderer
        /// instance id.
        /// </summary>
        bool TryGetPlaceholderModel(AssetModelKey assetModelKey, out PlaceholderModel placeholderModel);

        bool TryGetPlaceholderModel(RendererInstanceId instanceId, out PlaceholderModel placeholderModel);

        Guid GetAssetVariantIdForModel(uint modelId);

        /// <summary>
        /// Goes from a uint placeholder model id back to an AssetModelKey, whereas
        /// AddPlaceholderModel takes the key first and the model second.
        /// </summary>
        AssetModelKey GetAssetKeyForPlaceholder(uint placeholderModelId);

        void ClearAllPlaceholderModels();

        /// <summary>
        /// type defaults to Selectable (value 0), so Unselectable must be passed explicitly.
        /// </summary>
        void AddPlaceholderInstance(
            PlaceholderModel placeholderModel,
            uint instanceId,
            PlaceholderTransformation placeholderTransformation,
            PlaceholderModelType type = PlaceholderModelType.Selectable);

        /// <summary>
        /// Takes the same model, uint id and defaulted type as AddPlaceholderInstance, without the
        /// transformation.
        /// </summary>
        bool RemovePlaceholderInstance(
            PlaceholderModel placeholderModel,
            uint instanceId,
            PlaceholderModelType type = PlaceholderModelType.Selectable);

        /// <summary>
        /// Changes the type of an existing placeholder instance, addressed by RendererInstanceId
        /// rather than by model and uint id.
        /// </summary>
        void SetPlaceholderModelType(RendererInstanceId placeholderInstanceId, PlaceholderModelType type);

        /// <summary>
        /// Unlike AddPlaceholderInstance, this call has no type parameter.
        /// </summary>
        void UpdatePlaceholderInstance(PlaceholderModel placeholderModel, uint instanceId, PlaceholderTransformation placeholderTransformation);
    }
}
