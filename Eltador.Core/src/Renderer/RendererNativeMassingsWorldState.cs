/*
 * Keeps the renderer side of native massings in step with the host: it records which massing
 * models were sent and which of their instances exist, and mirrors the visible instances into one
 * renderer entity group. Renderer start creates that group and registers a mouse callback for
 * geometry in it, whose events are re-raised as RendererMouseEvent. Renderer stop resets hiding
 * and the effect, drops the callback and clears both maps. Hiding removes every stored instance
 * from the group and the world but keeps its parameters, so showing can re-add it. The same
 * instance map drives MassEffect and the search for models that no instance uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Eltador.ExtensionMethods;
using Eltador.RendererApi;
using Eltador.WorldTransfer;
using static Eltador.WorldTransfer.EltadorView;

namespace Eltador.Renderer
{
    public class RendererNativeMassingsWorldState : ObservableObject, IRendererNativeMassingsWorldState
    {
        public event EventHandler<EntityMouseInteractionEventArgs> RendererMouseEvent;

        /// <summary>
        /// Renderer internal entity id for the native massing asset entity group. This id has to be unique for all entity groups created inside a certain renderer instance.
        /// </summary>
        private const int EntityGroupId = 4;
        private readonly IEltadorInstance _instance;
        private IDisposable _geometryInteractionContext;

        private bool _areMassingsHidden;
        private IVisualEffect _massEffect;

        /// <summary>
        /// Sent models keyed by their configured definition; AddModel overwrites an existing entry
        /// for the same definition.
        /// </summary>
        private readonly ConcurrentDictionary<ConfiguredModelDefinition, SentModel> _sentMassingModels = new ConcurrentDictionary<ConfiguredModelDefinition, SentModel>();
        /// <summary>
        /// Every known massing instance with the parameters needed to re-add it to the world after
        /// hiding; entries stay here while massings are hidden.
        /// </summary>
        private readonly ConcurrentDictionary<RendererInstanceId, ModelInstanceParams> _massingGeometryInstances = new ConcurrentDictionary<RendererInstanceId, ModelInstanceParams>();

        public bool AreMassingsHidden
        {
            get => _areMassingsHidden;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same value
                // again does no renderer work.
                if (!SetProperty(ref _areMassingsHidden, value))
                {
                    return;
                }

                using (var api = _instance.BeginApiScope())
                {
                    // Both APIs are needed; if either is missing the renderer is left as it is,
                    // while the flag keeps the new value.
                    if (!api.TryGetEntityGroupApi(out var entityGroupApi) || !api.TryGetWorldApi(out var worldApi))
                    {
                        return;
                    }

                    // All removals or additions are batched between BeginUpdateWorld and
                    // EndUpdateWorld, and the finally block closes the batch even if one of the
                    // calls throws.
                    worldApi.BeginUpdateWorld();

                    try
                    {
                        // This goes through the MassEffect setter, which applies null to the
                        // instances still in the map; if the effect is already null no renderer
                        // call is made.
                        MassEffect = null;
                        foreach (var modelInstanceEntry in _massingGeometryInstances)
                        {
                            if (value) //hide instance
                            {
                                // The two branches run in mirrored order: hiding leaves the group
                                // before the world, showing enters the world before the group.
                                entityGroupApi.RemoveModelInstanceFromEntityGroup(EntityGroupId, modelInstanceEntry.Key.ModelId, modelInstanceEntry.Key.InstanceId);
                                worldApi.RemoveModelInstance((int)modelInstanceEntry.Key.ModelId, (int)modelInstanceEntry.Key.InstanceId);
                            }
                            else //show instance
                            {
                                worldApi.AddModelInstance((int)modelInstanceEntry.Key.ModelId, (int)modelInstanceEntry.Key.InstanceId, modelInstanceEntry.Value);
                                entityGroupApi.AddModelInstanceToEntityGroup(EntityGroupId, modelInstanceEntry.Key.ModelId, modelInstanceEntry.Key.InstanceId);
                            }
                        }
                    }
                    finally
                    {
                        worldApi.UpdateWorld(null);
                        worldApi.EndUpdateWorld();
                    }
                }
            }
        }

        /// <summary>
        /// Set only in the constructor and unchanged afterwards.
        /// </summary>
        public bool IsNativeMassingSupported { get; private set; }

        public IVisualEffect MassEffect
        {
            get => _massEffect;
            set
            {
                if (!SetProperty(ref _massEffect, value))
                {
                    return;
                }
                using (var apiScope = _instance.BeginApiScope())
                {
                    if (!apiScope.TryGetInteractionApi(out var interactionApi))
                    {
                        return;
                    }

                    // The effect, or null, is applied to the instance ids in the map at this
                    // moment; instances added later do not receive it from here.
                    interactionApi.SetVisualEffects(_massingGeometryInstances.Keys, value);
                }
            }
        }

        public RendererNativeMassingsWorldState(IEltadorInstance instance, IHostVersionReader hostVersionReader)
        {
            _instance = instance;
            _instance.EltadorStarted += OnEltadorStarted;
            _instance.EltadorStopped += OnEltadorStopped;

            string hostName = hostVersionReader.HostName;
            // Support depends on the host name alone: one of four fixed names turns it on, any
            // other name leaves it false.
            if (hostName == "ArchiCad" || hostName == "Revit" || hostName == "SketchUp" || hostName == "Sollavex")
            {
                IsNativeMassingSupported = true;
            }
        }

        private void OnEltadorStarted(object sender, EventArgs e)
        {
            // The group is created before the callback for it is registered; a non-OK result
            // throws out of this handler.
            WithEntityGroupApi(api => api.CreateEntityGroup(EntityGroupId));

            using (var api = _instance.BeginApiScope())
            {
                if (api.TryGetInteractionApi(out var interactionApi))
                {
                    // The returned subscription is kept in the field so the stop handler can
                    // dispose it.
                    interactionApi.SetOnEntityInteractionCallback(SceneEntityType.GEOMETRY, EntityGroupId, uint.MaxValue, OnNativeMassingMouseInteraction, out _geometryInteractionContext);
                }
            }
        }

        private void OnNativeMassingMouseInteraction(SceneEntityType entityType, uint modelId, uint instanceId, EntityInteractionEventKind action, ref EltadorAPI.EntityMouseInteractionParams interactionParams)
        {
            // Only CLICKED events carry the renderer's mouse parameters; every other kind is
            // forwarded with default parameters.
            EltadorAPI.EntityMouseInteractionParams interactionParamsCopy = (action == EntityInteractionEventKind.CLICKED ? interactionParams : default);
            // The three callback values become one RendererInstanceId, the same key type used by
            // the instance map.
            RendererMouseEvent?.Invoke(this, new EntityMouseInteractionEventArgs(new RendererInstanceId(modelId, instanceId, entityType), action, in interactionParamsCopy));
        }

        private void OnEltadorStopped(object sender, EventArgs e)
        {
            // Runs first: if massings were hidden, setting AreMassingsHidden to false re-adds them
            // to the world and group while they are still in the map, then the effect is cleared.
            ResetRendererState();
            // A start event sets this context; if no callback was registered it is null here
            // and nothing is disposed.
            _geometryInteractionContext?.Dispose();
            _geometryInteractionContext = null;
            // ClearAllInstances rebuilds the group only if the instance still reports IsRunning at
            // this point.
            ClearAllInstances();
            ClearAllModels();
        }

        public void AddModel(ConfiguredModelDefinition configuredModelDefinition, SentModel model)
        {
            _sentMassingModels[configuredModelDefinition] = model;
        }

        public bool TryGetModel(ConfiguredModelDefinition configuredModelDefinition, out SentModel model)
        {
            return _sentMassingModels.TryGetValue(configuredModelDefinition, out model);
        }

        public void AddInstance(RendererInstanceId instanceId, ModelInstanceParams instanceParams)
        {
            // TryAdd returns false for an id already present, which keeps the stored parameters
            // and skips the group call; while hidden the instance is only recorded, and showing
            // later adds it.
            if (_massingGeometryInstances.TryAdd(instanceId, instanceParams) && !AreMassingsHidden)
            {
                WithEntityGroupApi(api => api.AddModelInstanceToEntityGroup(EntityGroupId, instanceId.ModelId, instanceId.InstanceId));
            }
        }

        public void RemoveInstance(RendererInstanceId instanceId)
        {
            // Only ids that were actually in the map cause a group call.
            if (_massingGeometryInstances.TryRemove(instanceId, out var modelInstanceParam))
            {
                WithEntityGroupApi(api => api.RemoveModelInstanceFromEntityGroup(EntityGroupId, instanceId.ModelId, instanceId.InstanceId));
            }
        }

        public void ClearAllInstances()
        {
            // The local map is cleared even when the renderer is not running; the group is rebuilt
            // only while it runs.
            _massingGeometryInstances.Clear();
            if (_instance.IsRunning)
            {
                // we can't remove all instances at once so we remove and re-add the entity group
                WithEntityGroupApi(api => api.RemoveEntityGroup(EntityGroupId));
                WithEntityGroupApi(api => api.CreateEntityGroup(EntityGroupId));
            }
        }

        public void ClearAllModels()
        {
            _sentMassingModels.Clear();
        }

        /// <summary>
        /// Throws EltadorRendererException both when the API is unavailable and when the call
        /// returns anything other than OK.
        /// </summary>
        private void WithEntityGroupApi(Func<IEltadorEntityGroupApi, EltadorResult> method)
        {
            // Starts as ENGINE_NOT_INITIALIZED so a missing entity group API throws with that
            // result.
            var apiResult = EltadorResult.ENGINE_NOT_INITIALIZED;
            using (var api = _instance.BeginApiScope())
            {
                if (api.TryGetEntityGroupApi(out var entityGroupApi))
                {
                    apiResult = method(entityGroupApi);
                }
                if (apiResult != EltadorResult.OK)
                {
                    throw new EltadorRendererException(apiResult, "Could not apply changes to the asset entity group.");
                }
            }
        }

        public void ResetRendererState()
        {
            AreMassingsHidden = false;
            MassEffect = null;
        }

        public IEnumerable<int> GetUnusedModelIds()
        {
            return GetUnusedModels().Select(m => m.Value.ModelId).ToList();
        }

        public void RemoveUnusedModels()
        {
            // ConcurrentDictionary allows removal while it is being enumerated, so the lazy query
            // can drive the removals directly.
            GetUnusedModels().Select(m => m.Key).ForEach(key => _sentMassingModels.TryRemove(key, out _));
        }

        private IEnumerable<KeyValuePair<ConfiguredModelDefinition, SentModel>> GetUnusedModels()
        {
            // A model is unused when no stored instance has its ModelId; for example with models 3
            // and 5 sent and instances only of model 3, only model 5 is returned. The query is
            // lazy and reads both maps when enumerated.
            return _sentMassingModels.Where(m => !_massingGeometryInstances.Any(i => (int)i.Key.ModelId == m.Value.ModelId));
        }
    }
}
