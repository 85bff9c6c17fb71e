/*
 * Keeps an in-memory copy of the document's layers, keyed by object id, so that layer visibility
 * can be read under a lock and visibility changes can be reported. The constructor fills the
 * dictionary from the layer API and subscribes to its LayersChanged event. Each event rebuilds the
 * cached set by sorting ids into removed, kept and added layers. It then raises
 * LayersVisibilityChanged for the kept layers whose visibility differs. Lookups and updates share
 * one lock, so a lookup never sees a half-applied update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Layer = Eltador.Sollavex.Plugin.Models.Layer;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    public class LegacyLayerCache : Disposable, ILayerCache
    {
        #region Events

        /// <summary>
        /// Raised only when at least one layer present both before and after an update has a
        /// different visibility, and it fires while the cache lock is still held.
        /// </summary>
        public event EventHandler<LayersVisibilityChangedEventArgs> LayersVisibilityChanged;

        #endregion

        #region Fields

        private readonly ISollavexDocument _document;
        private readonly IWrappedLayerApi _layerApi;
        private readonly object _layersLock = new object();
        /// <summary>
        /// Keyed by Layer.ObjectId and guarded by _layersLock after construction.
        /// </summary>
        private readonly Dictionary<Guid, Layer> _layers;

        #endregion

        #region ctor

        public LegacyLayerCache(ISollavexDocument document, IWrappedLayerApi layerApi)
        {
            _document = document;
            _layerApi = layerApi;

            // ToDictionary throws if the API returns two layers with the same ObjectId.
            _layers = _layerApi.GetAllLayers().ToDictionary(l => l.ObjectId, l => l);

            _layerApi.LayersChanged += OnLayersChanged;
        }

        #endregion

        #region Implementation of ILayerCache

        /// <inheritdoc />
        public bool TryGetLayerVisibility(Guid layerObjectId, out LayerVisibility visibility)
        {
            lock (_layersLock)
            {
                if (_layers.TryGetValue(layerObjectId, out var layer))
                {
                    visibility = layer.Visibility;
                    return true;
                }
                else
                {
                    visibility = LayerVisibility.Visible; //Returning Visible, because on Layer creation, Visibility will also be set to Visible
                    return false;
                }
            }
        }

        #endregion

        #region Event Handlers

        private void OnLayersChanged(object sender, LayersChangedEventArgs args)
        {
            //Note: This needs to be a hard lock (no trying), because partially updated state has to be unreachable, otherwise this very well might crash, when snapshot is collected while cache is being updated
            lock (_layersLock)
            {
                var (isRefreshing, refreshed) = _document.GetRefreshedState();

                // While the document is refreshing or not yet refreshed, the update is dropped and
                // the cache keeps its previous contents.
                if (isRefreshing || !refreshed)
                {
                    return;
                }

                var previousLayerIds = _layers.Select(d => d.Key).ToArray();
                // The event carries the full current layer list rather than a delta, so the cache
                // is reconciled against it by id.
                var (addedLayerIds, removedLayerIds, persistedLayerIds) = DiffLayerIds(args.Layers.Select(d => d.ObjectId).ToArray(), previousLayerIds);
                RemoveLayers(removedLayerIds);
                // Runs only over ids present both before and after, so the indexer in UpdateLayers
                // finds the old layer; the removed and added ids are disjoint from these.
                var changedLayers = UpdateLayers(persistedLayerIds, args.Layers).ToArray();
                AddLayers(addedLayerIds, args.Layers);

                if (changedLayers.Any())
                {
                    LayersVisibilityChanged?.Invoke(this, new LayersVisibilityChangedEventArgs(changedLayers));
                }
            }
        }

        #endregion

        #region Sync

        private static (Guid[] addedLayerIds, Guid[] removedLayerIds, Guid[] persistedLayerIds) DiffLayerIds(Guid[] newIds, Guid[] oldIds)
        {
            var addedLayerIds = newIds.Except(oldIds).ToArray();
            var removedLayerIds = oldIds.Except(newIds).ToArray();
            // Except returns distinct ids, so new {A,B,C} and old {B,D} give added {A,C}, removed
            // {D} and kept {B}.
            var persistedLayerIds = newIds.Except(addedLayerIds).ToArray();
            return (addedLayerIds, removedLayerIds, persistedLayerIds);
        }

        private void RemoveLayers(Guid[] removedIds)
        {
            foreach (var removedId in removedIds)
            {
                _layers.Remove(removedId);
            }
        }

        private void AddLayers(Guid[] addedIds, Layer[] newLayers)
        {
            foreach (var addedLayerId in addedIds)
            {
                // Single throws if the new list lacks the id or holds it more than once.
                var layer = newLayers.Single(v => v.ObjectId == addedLayerId);
                _layers.Add(addedLayerId, layer);
            }
        }

        /// <summary>
        /// Replaces every kept layer with its new instance and returns a record for each one whose
        /// Visibility changed; a layer with unchanged visibility is still replaced.
        /// </summary>
        private IEnumerable<LayerVisibilityChanged> UpdateLayers(Guid[] changedCandidatesIds, Layer[] newLayers)
        {
            var changedLayers = new List<LayerVisibilityChanged>();

            foreach (var changedLayerId in changedCandidatesIds)
            {
                var newLayer = newLayers.Single(v => v.ObjectId == changedLayerId);

                var oldLayer = _layers[changedLayerId];

                if (oldLayer.Visibility != newLayer.Visibility)
                {
                    changedLayers.Add(new LayerVisibilityChanged(oldLayer, newLayer));
                }

                _layers[changedLayerId] = newLayer;
            }

            return changedLayers;
        }

        #endregion

        /// <summary>
        /// Detaches the handler so the layer API no longer calls into this instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _layerApi.LayersChanged -= OnLayersChanged;
        }
    }
}
