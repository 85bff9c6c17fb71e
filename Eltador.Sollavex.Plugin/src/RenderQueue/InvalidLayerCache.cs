/*
 * An ILayerCache whose visibility lookup always throws NotSupportedException and whose Dispose
 * does nothing. Nothing in this class raises LayersVisibilityChanged.
 */
using System;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    /// <inheritdoc />
    public sealed class InvalidLayerCache : ILayerCache
    {
        /// <summary>
        /// Never returns a value, so callers must not query layer visibility through this
        /// implementation.
        /// </summary>
        public bool TryGetLayerVisibility(Guid layerObjectId, out LayerVisibility visibility)
        {
            throw new NotSupportedException("Not required in 2021 and up.");
        }

        public void Dispose()
        {
        }

        public event EventHandler<LayersVisibilityChangedEventArgs> LayersVisibilityChanged;
    }
}
