/*
 * Lists the host's layers and the active one, converting each marshaled layer to a model Layer,
 * and turns the host's layer callback into LayersChanged. The callback itself carries no layer
 * data, so the handler queries the whole list again. Registration calls the host directly.
 */
using System;
using System.Collections.Generic;
using Eltador.Sollavex.Plugin.Api.Delegates;
using Eltador.Sollavex.Plugin.Api.LowLevel;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Reads the host's layers and raises the host's layer callback as an event with the new list.
    /// </summary>
    public class WrappedLayerApi : UnmanagedCallbackHandler<LayerDelegateContainer>, IWrappedLayerApi
    {
        private readonly IHostApi _hostApi;
        private readonly ILogger _logger;

        public event EventHandler<LayersChangedEventArgs> LayersChanged;

        public WrappedLayerApi(IHostApi hostApi, ILogger logger)
        {
            _hostApi = hostApi;
            _logger = logger;

            InitializeUnmanagedCallbacks();
        }

        protected override LayerDelegateContainer CreateCallbackContainer() => new(OnLayersChanged);

        protected override void RegisterCallbacks(LayerDelegateContainer callbacks) => _hostApi.RegisterLayerEvents(callbacks);

        protected override void UnregisterCallbacks() => _hostApi.UnregisterLayerEvents();

        public Layer[] GetAllLayers()
        {
            var layers = new List<Layer>();
            _hostApi.GetAllLayers(layer => layers.Add(layer.Unmarshal()));
            return layers.ToArray();
        }

        public Layer GetActiveLayer()
        {
            // The host fills the layer through the out parameter, and it is unmarshaled as
            // returned.
            _hostApi.GetActiveLayer(out var layer);
            return layer.Unmarshal();
        }

        private void OnLayersChanged()
        {
            try
            {
                // The full list is fetched only when there is a subscriber. A failure in fetching
                // or handling is logged, not passed to the host.
                LayersChanged?.Invoke(this, new LayersChangedEventArgs(GetAllLayers()));
            }
            catch (Exception e)
            {
                _logger.LogException(e);
            }
        }
    }
}
