using System;

using Eltador.Sollavex.Plugin.Models;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue
{
    /// <summary>
    /// Provides an interface for a cache of native materials.
    /// </summary>
    public interface INativeMaterialCache : IDisposable
    {
        /// <summary>
        /// Represents an eventhandler for materials changed events.
        /// </summary>
        event EventHandler<MaterialsChangedEventArgs> MaterialsChanged;

        /// <summary>
        /// Gets the native material by name.
        /// </summary>
        /// <param name="materialName">Name of the material.</param>
        NativeMaterial GetNativeMaterial(string materialName);
    }
}
