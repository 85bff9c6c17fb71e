using System;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// Holds the plug-in's current rendering state (active render queue, camera sync, tessellation
    /// quality) and tells when it is replaced.
    /// </summary>
    public interface ICurrentRenderingStateProvider
    {
        RenderingState CurrentState { get; set; }

        event EventHandler<RenderingStateChangedEventArgs> CurrentStateChanged;
    }
}
