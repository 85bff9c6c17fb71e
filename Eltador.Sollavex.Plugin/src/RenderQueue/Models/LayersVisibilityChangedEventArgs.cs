using System;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// Raised by a layer cache when layers became visible or invisible.
    /// </summary>
    public class LayersVisibilityChangedEventArgs : EventArgs
    {
        public LayersVisibilityChangedEventArgs(LayerVisibilityChanged[] layersVisibilityChanged)
        {
            LayersVisibilityChanged = layersVisibilityChanged;
        }

        public LayerVisibilityChanged[] LayersVisibilityChanged { get; }
    }
}
