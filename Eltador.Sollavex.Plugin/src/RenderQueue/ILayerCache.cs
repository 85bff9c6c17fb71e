using System;

using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    /// <summary>
    /// Implements callbacks for layer change events (data extracted from Sollavex) and store the layer visibility data.
    /// </summary>
    public interface ILayerCache : IDisposable
    {
        /// <summary>
        /// Adds an event handler for an event that is raised when the visibility properties of a Sollavex layer are changed.
        /// </summary>
        event EventHandler<LayersVisibilityChangedEventArgs> LayersVisibilityChanged;

        /// <summary>
        /// Gets the visibility state of the layer with the specified Sollavex layer object id.
        /// </summary>
        /// <returns>A value that indicates whether the state was found.</returns>
        bool TryGetLayerVisibility(Guid layerObjectId, out LayerVisibility visibility);
    }
}
