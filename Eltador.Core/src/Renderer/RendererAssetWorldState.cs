/*
 * Keeps a thread-shared record of what has been sent to the renderer: asset models, RPC
 * replacement models and placeholder models, their instances with transforms, read-only flags and
 * selectability. Instance membership is mirrored into one renderer entity group. Renderer calls go
 * through API scopes opened on the injected instance, and group changes go through
 * WithEntityGroupApi. Every instance removal goes to InvokeOrQueueModelInstancesRemovedEvent. That
 * method either raises ModelInstancesRemoved at once or, while an editing scope is open, collects
 * the ids until the last scope is disposed. The entity group is created only when the instance
 * raises EltadorStarted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Eltador.Assets;
using Eltador.ExtensionMethods;
using Eltador.RendererApi;
using Eltador.WorldTransfer;
using GlmSharp;

namespace Eltador.Renderer
{
    public class RendererAssetWorldState : IRendererAssetWorldState
    {
        /// <summary>
        /// Raised with the ids of removed instances, rebuilt with GEOMETRY or PLACEHOLDER to match
        /// what was removed. One call can carry many ids when removals were batched inside editing
        /// scopes.
        /// </summary>
        public event EventHandler<IEnumerable<RendererInstanceId>> ModelInstancesRemoved;

        /// <summary>
        /// The single group id used by every group call in this class. It is created on start and
        /// is dropped and recreated by ClearAllAssetInstances.
        /// </summary>
        public const int EntityGroupId = 1;
        /// <summary>
        /// Set only inside UpdatePlaceholderInstance while it holds _editingScopesLock. While it is
        /// true, removal ids are dropped rather than queued.
        /// </summary>
        private bool _suppressInstanceRemovedNotifications;

        /// <summary>
        /// Asset and RPC replacement instances with the instance object and its world transform,
        /// keyed by the id converted from the instance.
        /// </summary>
        private readonly ConcurrentDictionary<RendererInstanceId, (SentModelInstance, dmat4)> _localAssetInstanceTransforms
            = new ConcurrentDictionary<RendererInstanceId, (SentModelInstance, dmat4)>();

        private readonly ConcurrentDictionary<AssetModelKey, SentAssetModel> _sentAssets = new ConcurrentDictionary<AssetModelKey, SentAssetModel>();

        /// <summary>
        /// RPC replacement models keyed by their int model id; adding a second model with the same
        /// id replaces the first.
        /// </summary>
        private readonly ConcurrentDictionary<int, SentModel> _sentRpcReplacements = new ConcurrentDictionary<int, SentModel>();

        /// <summary>
        /// Keys are compared with AssetModelKey.UncustomizedEqualityComparer, unlike _sentAssets,
        /// which uses the key type's default equality.
        /// </summary>
        private readonly ConcurrentDictionary<AssetModelKey, RendererAssetLibrary.PlaceholderModel> _sentPlaceholders
            = new ConcurrentDictionary<AssetModelKey, RendererAssetLibrary.PlaceholderModel>(AssetModelKey.UncustomizedEqualityComparer);

        /// <summary>
        /// Reverse lookup from placeholder model id to its key. It is kept in step with
        /// _sentPlaceholders by AddPlaceholderModel and its NoInstancesLeft handler.
        /// </summary>
        private readonly ConcurrentDictionary<uint, AssetModelKey> _placeholderModelIdToAssetKey = new ConcurrentDictionary<uint, AssetModelKey>();

        /// <summary>
        /// Keyed by instance id alone, so an instance id belongs to at most one placeholder model.
        /// Re-adding the id under another model replaces the entry.
        /// </summary>
        private readonly ConcurrentDictionary<uint, uint> _placeholderInstanceIdToModelId = new ConcurrentDictionary<uint, uint>();

        /// <summary>
        /// Used as a set of placeholder instances kept out of the entity group; only the key
        /// matters, and the value stored is always true.
        /// </summary>
        private readonly ConcurrentDictionary<uint, bool> _unselectablePlaceholderInstances = new ConcurrentDictionary<uint, bool>();

        /// <summary>
        /// Keys carry SceneEntityType.GEOMETRY. They also serve as the list of asset instances that
        /// ClearAllAssetInstances reports.
        /// </summary>
        private readonly ConcurrentDictionary<RendererInstanceId, bool> _readonlyStates = new ConcurrentDictionary<RendererInstanceId, bool>();

        /// <summary>
        /// Guards _editingScopes, _removedModelInstances and the check of
        /// _suppressInstanceRemovedNotifications.
        /// </summary>
        private readonly object _editingScopesLock = new object();
        
        private readonly List<EditingScope> _editingScopes = new List<EditingScope>();

        /// <summary>
        /// Ids waiting to be reported. The set drops duplicates, so an id removed twice within one
        /// batch is reported once.
        /// </summary>
        private readonly HashSet<RendererInstanceId> _removedModelInstances = new HashSet<RendererInstanceId>();
        
        private readonly IEltadorInstance _instance;

        public RendererAssetWorldState(IEltadorInstance instance)
        {
            _instance = instance;
            // Group creation waits for EltadorStarted. A failure there surfaces as
            // EltadorRendererException from this handler.
            _instance.EltadorStarted += OnEltadorStarted;
        }

        private void OnEltadorStarted(object sender, EventArgs e)
        {
            WithEntityGroupApi(api => api.CreateEntityGroup(EntityGroupId));
        }

        /// <summary>
        /// While any returned scope is undisposed, removed ids accumulate; disposing the last open
        /// scope raises one ModelInstancesRemoved. Example: with two scopes open and three
        /// instances removed inside them, handlers get one call with three ids when the second of
        /// the two scopes is disposed.
        /// </summary>
        public IDisposable BeginEditingScope()
        {
            return new EditingScope(this);
        }

        /// <summary>
        /// Registers itself in the owner's list on construction and unregisters on dispose, so
        /// scopes may be disposed in any order.
        /// </summary>
        private class EditingScope : Disposable
        {
            private readonly RendererAssetWorldState _rendererAssetWorldState;

            public EditingScope(RendererAssetWorldState rendererAssetWorldState)
            {
                _rendererAssetWorldState = rendererAssetWorldState;
                lock (_rendererAssetWorldState._editingScopesLock)
                {
                    _rendererAssetWorldState._editingScopes.Add(this);
                }
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    bool raiseEvent;
                    lock (_rendererAssetWorldState._editingScopesLock)
                    {
                        _rendererAssetWorldState._editingScopes.Remove(this);
                        // Checked under the lock, so when two scopes are disposed at once exactly
                        // one sees the list empty. The event is raised outside the lock, with an
                        // empty array if nothing was queued.
                        raiseEvent = !_rendererAssetWorldState._editingScopes.Any();
                    }

                    if (raiseEvent)
                    {
                        _rendererAssetWorldState.RaiseModelInstancesRemoved();
                    }
                }
            }
        }

        /// <summary>
        /// The cast maps between the two AssetSourceType enums by numeric value. ToArray copies the
        /// result, so later changes to _sentAssets do not affect it.
        /// </summary>
        public IEnumerable<AssetModelKey> GetSentAssetsIdsForSourceType(AssetSourceType sourceType)
        {
            return _sentAssets
                .Where(kvp => kvp.Value.Source == (Cad.Assets.AssetSourceType)sourceType)
                .Select(kvp => kvp.Key)
                .ToArray();
        }

        /// <summary>
        /// Returns lazy queries over the live dictionaries, evaluated only when enumerated.
        /// Geometry ids come from stored asset instances and placeholder ids from the
        /// instance-to-model map; other types yield nothing.
        /// </summary>
        public IEnumerable<uint> GetInstanceIds(uint modelId, SceneEntityType type)
        {
            switch (type)
            {
                case SceneEntityType.GEOMETRY:
                    return _localAssetInstanceTransforms
                        .Where(inst => inst.Key.ModelId == modelId)
                        .Select(inst => inst.Key.InstanceId);

                case SceneEntityType.PLACEHOLDER:
                    return _placeholderInstanceIdToModelId
                        .Where(entry => entry.Value == modelId)
                        .Select(entry => entry.Key);

                default:
                    return Enumerable.Empty<uint>();
            }
        }
        
        /// <summary>
        /// The key is derived from the model by conversion. A model with an equal key replaces the
        /// earlier one without any usage check.
        /// </summary>
        public void AddModel(SentAssetModel model)
        {
            _sentAssets[(AssetModelKey)model] = model;
        }

        public void AddRpcReplacementModel(SentModel model)
        {
            _sentRpcReplacements[model.ModelId] = model;
        }

        public bool TryGetModel(AssetModelKey key, out SentAssetModel model)
        {
            return _sentAssets.TryGetValue(key, out model);
        }

        public bool TryGetModels(Guid id, Cad.Assets.AssetSourceType source, out ICollection<SentAssetModel> models)
        {
            // Matches on VariantId and Source only, so every key with that variant id and source
            // is returned; the result is true when at least one matched.
            models = _sentAssets.Where(kvp => kvp.Key.VariantId == id && kvp.Key.Source == source).Select(kvp => kvp.Value).ToArray();
            return models.Any();
        }

        public bool RemoveModel(AssetModelKey key)
        {
            // A model that still has instances causes a throw instead of removal; an unknown key
            // returns false.
            if (_sentAssets.TryGetValue(key, out var sent) && sent.UsageCount > 0)
            {
                throw new ArgumentException(@"Unable to remove model. Instances of that model are still in use.");
            }

            return _sentAssets.TryRemove(key, out _);
        }

        public bool RemoveRpcReplacementModel(int id)
        {
            if (_sentRpcReplacements.TryGetValue(id, out var sent) && sent.UsageCount > 0)
            {
                throw new ArgumentException(@"Unable to remove model. Instances of that rpc model are still in use.");
            }

            return _sentRpcReplacements.TryRemove(id, out _);
        }

        public IEnumerable<int> GetUnusedModelIds()
        {
            // Model ids of sent assets whose UsageCount is zero; RPC replacement models are not
            // considered.
            return GetUnusedModelIdMap().Values;
        }

        public void RemoveUnusedModels()
        {
            // Works from a snapshot of unused models. RemoveModel checks the usage count again and
            // throws if a model has gained an instance since the snapshot.
            foreach (var (assetModelKey, _) in GetUnusedModelIdMap())
            {
                RemoveModel(assetModelKey);
            }
        }

        /// <returns>A dictionary mapping asset model keys to IDs.</returns>
        private IDictionary<AssetModelKey, int> GetUnusedModelIdMap()
        {
            return _sentAssets.Where(x => x.Value.UsageCount == 0).ToDictionary(asset => asset.Key, asset => asset.Value.ModelId);
        }
        
        public void ClearAllModels()
        {
            // Drops model records only; stored instances, read-only flags and the entity group are
            // left as they are.
            _sentAssets.Clear();
            _sentRpcReplacements.Clear();
        }

        public void UnpinAllModels()
        {
            // Acts on placeholder models only.
            _sentPlaceholders.Values.ForEach(p => p.Unpin());
        }

        public void AddAssetInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly)
        {
            // The instance must refer to a model object already in _sentAssets, found with == by
            // scanning all sent assets.
            if (!_sentAssets.Values.Any(s => s == instance.Model))
            {
                throw new ArgumentException(@"Unable to add model instance for unknown model.");
            }

            AddInstance(instance, transformation, isReadonly);
        }

        public void AddRpcReplacementAssetInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly)
        {
            // Same path as AddAssetInstance, but the model is looked up among the RPC replacement
            // models.
            if (!_sentRpcReplacements.Values.Any(s => s == instance.Model))
            {
                throw new ArgumentException(@"Unable to add model instance for unknown rpc asset model.");
            }

            AddInstance(instance, transformation, isReadonly);
        }

        private void AddInstance(SentModelInstance instance, dmat4 transformation, bool isReadonly)
        {
            // Rejects the all-zero matrix, which is the default dmat4.
            if (transformation == new dmat4())
            {
                throw new ArgumentException(@"Invalid matrix", nameof(transformation));
            }

            // The transform is stored first; the instance then joins the entity group, which
            // throws on failure, and the read-only flag is recorded last.
            _localAssetInstanceTransforms[(RendererInstanceId)instance] = (instance, transformation);
            var modelId = (uint)instance.Model.ModelId;
            var instanceId = (uint)instance.InstanceId;
            WithEntityGroupApi(api => api.AddModelInstanceToEntityGroup(EntityGroupId, modelId, instanceId));
            // TryAdd keeps any flag already stored for this id. RemoveAssetInstance deletes the
            // flag, so a removed and re-added instance gets the new value.
            _readonlyStates.TryAdd(new RendererInstanceId(modelId, instanceId, SceneEntityType.GEOMETRY), isReadonly);
        }

        public bool TryGetAssetInstance(RendererInstanceId instance, out (SentModelInstance, dmat4 transformation) data)
        {
            return _localAssetInstanceTransforms.TryGetValue(instance, out data);
        }

        public bool TryGetPlaceholderTransform(RendererInstanceId instanceId, out dmat4 transformation)
        {
            // On failure the out value stays the identity matrix. For a non-placeholder id the
            // renderer query is skipped, and the stored transform with the same model and instance
            // ids is returned instead.
            transformation = dmat4.Identity;

            if (instanceId.Type == SceneEntityType.PLACEHOLDER)
            {
                // try to get the transformation via the API
                using (var scope = _instance.BeginApiScope())
                {
                    if (scope.TryGetPlaceholderApi(out var placeholderApi)
                        && placeholderApi.GetPlaceholderTransformation(instanceId.ModelId, instanceId.InstanceId, out var mat) == EltadorResult.SUCCESS)
                    {
                        transformation = mat.ToDoubleMat4();
                        return true;
                    }
                }
            }

            // the placeholder instance may already have been deleted
            var key = _localAssetInstanceTransforms.Keys.FirstOrDefault(i => i.InstanceId == instanceId.InstanceId && i.ModelId == instanceId.ModelId);
            if (key != default && TryGetAssetInstance(key, out var data))
            {
                transformation = data.Item2;
                return true;
            }

            return false;
        }

        public bool RemoveAssetInstance(RendererInstanceId instance)
        {
            // Group removal, flag removal and the event follow only when this call removed the
            // stored instance. A second call for the same id returns false and reports nothing.
            if (_localAssetInstanceTransforms.TryRemove(instance, out _))
            {
                WithEntityGroupApi(api => api.RemoveModelInstanceFromEntityGroup(EntityGroupId, instance.ModelId, instance.InstanceId));
                _readonlyStates.TryRemove(new RendererInstanceId(instance.ModelId, instance.InstanceId, SceneEntityType.GEOMETRY), out _);
                // The reported id is rebuilt with GEOMETRY whatever Type the argument carries.
                InvokeOrQueueModelInstancesRemovedEvent(new[]
                    {new RendererInstanceId(instance.ModelId, instance.InstanceId, SceneEntityType.GEOMETRY)});
                return true;
            }

            return false;
        }

        public bool IsAssetInstanceReadOnly(RendererInstanceId instanceId)
        {
            // Unknown ids read as not read-only.
            return _readonlyStates.TryGetValue(instanceId, out var isReadOnly) && isReadOnly;
        }

        public void ClearAllAssetInstances()
        {
            var removedInstances = _readonlyStates.Select(x => new RendererInstanceId(x.Key.ModelId, x.Key.InstanceId, SceneEntityType.GEOMETRY));
            // The lazy Select is copied by InvokeOrQueueModelInstancesRemovedEvent before the
            // Clear calls below run. As a result, every instance recorded in _readonlyStates is
            // reported.
            InvokeOrQueueModelInstancesRemovedEvent(removedInstances);
            _sentAssets.Clear();
            _sentRpcReplacements.Clear();
            _localAssetInstanceTransforms.Clear();
            _readonlyStates.Clear();
            // The group is dropped and recreated instead of removing members one by one, and the
            // selectable placeholder instances are added back. The result of the remove call is
            // not checked.
            WithEntityGroupApi(api =>
            {
                api.RemoveEntityGroup(EntityGroupId);
                var result = api.CreateEntityGroup(EntityGroupId);
                foreach (var placeholder in _placeholderInstanceIdToModelId)
                {
                    // Unselectable placeholders are not re-added. After the first failing add, the
                    // remaining placeholders are skipped and that result is returned, so
                    // WithEntityGroupApi throws with the dictionaries already cleared.
                    if (result == EltadorResult.SUCCESS && !_unselectablePlaceholderInstances.ContainsKey(placeholder.Key))
                    {
                        result = api.AddPlaceholderInstanceToEntityGroup(EntityGroupId, placeholder.Value, placeholder.Key);
                    }
                }

                return result;
            });
        }

        public void AddPlaceholderModel(AssetModelKey assetModelKey, RendererAssetLibrary.PlaceholderModel placeholderModel)
        {
            // Each call subscribes its own local handler. That handler removes both entries once
            // the model raises NoInstancesLeft, and it unsubscribes itself on that first run.
            _sentPlaceholders[assetModelKey] = placeholderModel;
            _placeholderModelIdToAssetKey[placeholderModel.Id] = assetModelKey;

            void OnNoInstancesLeft(object sender, EventArgs e)
            {
                placeholderModel.NoInstancesLeft -= OnNoInstancesLeft;
                _sentPlaceholders.TryRemove(assetModelKey, out _);
                _placeholderModelIdToAssetKey.TryRemove(placeholderModel.Id, out _);
            }

            placeholderModel.NoInstancesLeft += OnNoInstancesLeft;
        }

        public void AddPlaceholderInstance(RendererAssetLibrary.PlaceholderModel placeholderModel,
            uint instanceId,
            PlaceholderTransformation placeholderTransformation,
            PlaceholderModelType type = PlaceholderModelType.Selectable)
        {
            // The model must be known by id, found by scanning all sent placeholder models.
            if (!_sentPlaceholders.Values.Any(placeholders => placeholders.Id == placeholderModel.Id))
            {
                throw new ArgumentException(@"Unable to add placeholder instance for unknown model.");
            }

            var result = EltadorResult.GENERIC_ERROR;

            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetPlaceholderApi(out var placeholderApi))
                {
                    result = placeholderApi.AddPlaceholderInstance(placeholderModel.Id, instanceId, placeholderTransformation);
                }

                // Throwing here, before any bookkeeping, leaves the instance count, the map and
                // the selectability unchanged. A missing placeholder API counts as a failure.
                if (result != EltadorResult.SUCCESS)
                {
                    throw new EltadorRendererException(result, @"Failed to add placeholder instance to the renderer");
                }

                // Counted only after the renderer accepted the instance, matching the decrement in
                // RemovePlaceholderInstance.
                placeholderModel.IncrementInstanceCount();
                _placeholderInstanceIdToModelId[instanceId] = placeholderModel.Id;

                // Selectable instances join the group and lose any unselectable mark. Others stay
                // out of the group and are marked; ClearAllAssetInstances and
                // UpdatePlaceholderInstance read that mark.
                if (type == PlaceholderModelType.Selectable)
                {
                    WithEntityGroupApi(api => api.AddPlaceholderInstanceToEntityGroup(EntityGroupId, placeholderModel.Id, instanceId));
                    _unselectablePlaceholderInstances.TryRemove(instanceId, out _);
                }
                else
                {
                    _unselectablePlaceholderInstances[instanceId] = true;
                }
            }
        }

        public bool RemovePlaceholderInstance(RendererAssetLibrary.PlaceholderModel placeholderModel, uint instanceId, PlaceholderModelType type = PlaceholderModelType.Selectable)
        {
            // An unknown instance id counts as already removed: the call returns true without
            // touching the renderer.
            if (!_placeholderInstanceIdToModelId.TryGetValue(instanceId, out var modelId))
            {
                return true;
            }

            // The type only decides whether the instance leaves the group. This step comes first
            // and throws on failure, leaving the renderer instance and all bookkeeping in place.
            if (type == PlaceholderModelType.Selectable)
            {
                WithEntityGroupApi(api => api.RemovePlaceholderInstanceFromEntityGroup(EntityGroupId,
                    _placeholderInstanceIdToModelId[instanceId],
                    instanceId));
            }

            var result = EltadorResult.GENERIC_ERROR;

            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetPlaceholderApi(out var placeholderApi))
                {
                    result = placeholderApi.RemovePlaceholderInstance(placeholderModel.Id, instanceId);
                }

                if (result != EltadorResult.SUCCESS)
                {
                    throw new EltadorRendererException(result, @"Failed to remove placeholder instance from the renderer");
                }

                // The count drops once the renderer has removed the instance, even if the map
                // entry below is already gone.
                placeholderModel.DecrementInstanceCount();
                _unselectablePlaceholderInstances.TryRemove(instanceId, out _);
                // False only when the entry disappeared after the lookup at the top. The event
                // comes only from the call that removed the entry.
                if (_placeholderInstanceIdToModelId.TryRemove(instanceId, out _))
                {
                    InvokeOrQueueModelInstancesRemovedEvent(new[]
                        { new RendererInstanceId(placeholderModel.Id, instanceId, SceneEntityType.PLACEHOLDER) });
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Moves an existing placeholder instance into or out of the entity group without touching
        /// the renderer instance. Types other than the two handled change nothing.
        /// </summary>
        public void SetPlaceholderModelType(RendererInstanceId placeholderInstanceId, PlaceholderModelType type)
        {
            if (placeholderInstanceId.Type != SceneEntityType.PLACEHOLDER)
            {
                throw new ArgumentException(
                    $"Expected type {SceneEntityType.PLACEHOLDER} for model instance {placeholderInstanceId.InstanceId} but found {placeholderInstanceId.Type}.");
            }

            if (!_placeholderInstanceIdToModelId.TryGetValue(placeholderInstanceId.InstanceId, out var modelId))
            {
                throw new ArgumentException($"Placeholder instance with id {placeholderInstanceId.InstanceId} does not exist.");
            }

            switch (type)
            {
                case PlaceholderModelType.Selectable:
                    WithEntityGroupApi(api => api.AddPlaceholderInstanceToEntityGroup(EntityGroupId, modelId, placeholderInstanceId.InstanceId));
                    _unselectablePlaceholderInstances.TryRemove(placeholderInstanceId.InstanceId, out _);
                    break;
                case PlaceholderModelType.Unselectable:
                    WithEntityGroupApi(api => api.RemovePlaceholderInstanceFromEntityGroup(EntityGroupId, modelId, placeholderInstanceId.InstanceId));
                    _unselectablePlaceholderInstances[placeholderInstanceId.InstanceId] = true;
                    break;
            }
        }

        /// <summary>
        /// Removes and re-adds the instance with its current selectability. The type is read before
        /// removal, because RemovePlaceholderInstance clears the unselectable mark.
        /// </summary>
        public void UpdatePlaceholderInstance(
            RendererAssetLibrary.PlaceholderModel placeholderModel,
            uint instanceId,
            PlaceholderTransformation placeholderTransformation)
        {
            // Workaround issues with the renderer not updating picking ids when 
            // only updating the transform (Bug E4-3301)
            lock (_editingScopesLock)
            {
                try
                {
                    // The lock is held through both calls. Monitor is reentrant, so the nested
                    // event method still runs on this thread and sees the flag, while other
                    // threads wait instead of being silenced. If the add throws, the instance
                    // stays removed and no event is raised.
                    _suppressInstanceRemovedNotifications = true;
                    var type = _unselectablePlaceholderInstances.ContainsKey(instanceId)
                        ? PlaceholderModelType.Unselectable
                        : PlaceholderModelType.Selectable;
                    RemovePlaceholderInstance(placeholderModel, instanceId, type);
                    AddPlaceholderInstance(placeholderModel, instanceId, placeholderTransformation, type);
                    
                }
                finally
                {
                    _suppressInstanceRemovedNotifications = false;
                }
            }
        }

        public bool TryGetPlaceholderModel(AssetModelKey assetModelKey, out RendererAssetLibrary.PlaceholderModel placeholderModel)
        {
            return _sentPlaceholders.TryGetValue(assetModelKey, out placeholderModel);
        }

        public bool TryGetPlaceholderModel(RendererInstanceId instanceId, out RendererAssetLibrary.PlaceholderModel placeholderModel)
        {
            // Searches by model id only; the first placeholder model with that id is returned and
            // the instance id is ignored.
            placeholderModel = _sentPlaceholders.Values.FirstOrDefault(p => p.Id == instanceId.ModelId);
            return placeholderModel != null;
        }

        public Guid GetAssetVariantIdForModel(uint modelId)
        {
            // First throws InvalidOperationException when no sent asset has this model id.
            return _sentAssets.First(e => e.Value.ModelId == modelId).Key.VariantId;
        }
        
        public AssetModelKey GetAssetKeyForPlaceholder(uint placeholderModelId)
        {
            // The indexer throws KeyNotFoundException for an unknown id, for example after
            // NoInstancesLeft removed the entry.
            return _placeholderModelIdToAssetKey[placeholderModelId];
        }

        public void ClearAllPlaceholderModels()
        {
            // Order matters here. The removed ids are copied while the map is full, the group
            // removal reads the same map, and only then are the maps cleared. If the group removal
            // throws, _sentPlaceholders is already empty but the other maps are kept.
            var removedInstances = _placeholderInstanceIdToModelId.Select(x => new RendererInstanceId(x.Value, x.Key, SceneEntityType.PLACEHOLDER));
            void RemovePlaceholderInstancesFromEntityGroup()
            {
                // Tries every placeholder, including those after a failure, and throws once at the
                // end. A missing entity group API leaves erroredOut false, so in that case nothing
                // is thrown.
                var erroredOut = false;
                using (var scope = _instance.BeginApiScope())
                {
                    if (scope.TryGetEntityGroupApi(out var entityGroupApi))
                    {
                        foreach (var placeholder in _placeholderInstanceIdToModelId)
                        {
                            var result = entityGroupApi.RemovePlaceholderInstanceFromEntityGroup(EntityGroupId, placeholder.Value, placeholder.Key);
                            erroredOut = erroredOut || result != EltadorResult.SUCCESS;
                        }    
                    }

                    if (erroredOut)
                    {
                        throw new EltadorRendererException(EltadorResult.INVALID_OPERATION, @"Could not apply all changes to the asset entity group.");
                    }   
                }
            }
            
            InvokeOrQueueModelInstancesRemovedEvent(removedInstances);
            _sentPlaceholders.Clear();
            RemovePlaceholderInstancesFromEntityGroup();
            _placeholderModelIdToAssetKey.Clear();
            _placeholderInstanceIdToModelId.Clear();
            _unselectablePlaceholderInstances.Clear();
        }

        /// <summary>
        /// If the entity group API is unavailable, the result stays GenericFailure and the call
        /// throws. Every group change therefore either succeeds or raises
        /// EltadorRendererException.
        /// </summary>
        private void WithEntityGroupApi(Func<IEltadorEntityGroupApi, EltadorResult> method)
        {
            var result = EltadorResult.GENERIC_ERROR;
            using (var scope = _instance.BeginApiScope())
            {
                if (scope.TryGetEntityGroupApi(out var placeholderApi))
                {
                    result = method.Invoke(placeholderApi);
                }

                if (result != EltadorResult.SUCCESS)
                {
                    throw new EltadorRendererException(result, @"Could not apply changes to the asset entity group.");
                }
            }
        }

        private void InvokeOrQueueModelInstancesRemovedEvent(IEnumerable<RendererInstanceId> removedInstances)
            => InvokeOrQueueModelInstancesRemovedEvent(removedInstances.ToArray());

        private void InvokeOrQueueModelInstancesRemovedEvent(params RendererInstanceId[] removedInstances)
        {
            bool raiseEvent;
            lock (_editingScopesLock)
            {
                // While suppression is on, ids are discarded rather than queued. Otherwise they
                // join the pending set and are reported at once unless an editing scope is open.
                if (_suppressInstanceRemovedNotifications) return;
            
                _removedModelInstances.UnionWith(removedInstances);
                raiseEvent = !_editingScopes.Any();
            }

            if (raiseEvent)
            {
                RaiseModelInstancesRemoved();
            }
        }

        /// <summary>
        /// The pending ids are copied and the set is cleared before handlers receive the copy. Ids
        /// queued by a handler during the call are reported separately.
        /// </summary>
        private void RaiseModelInstancesRemoved()
        {
            RendererInstanceId[] removed;
            lock (_editingScopesLock)
            {
                removed = _removedModelInstances.ToArray();
                ClearRemovedInstances();
            }

            ModelInstancesRemoved?.Invoke(this, removed);
        }

        private void ClearRemovedInstances()
        {
            _removedModelInstances.Clear();
        }
    }
}
