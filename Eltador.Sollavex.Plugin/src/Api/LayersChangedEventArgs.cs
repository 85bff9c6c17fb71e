using System;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// Raised when the host's layers change, with all layers as they are now.
    /// </summary>
    public class LayersChangedEventArgs : EventArgs
    {
        public LayersChangedEventArgs(Layer[] layers)
        {
            Layers = layers;
        }

        public Layer[] Layers { get; }
    }
}
