using ILiveViewport = Eltador.Cad.RenderingSync.ILiveViewport;

namespace Eltador.Cad.RenderingSync
{
    /// <summary>
    /// Provides data for the <see cref="ILiveViewport.TakeScreenshotRequested" /> event.
    /// </summary>
    public sealed class TakeScreenshotRequestEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the requesting LiveViewport.
        /// </summary>
        public required ILiveViewport LiveViewport { get; init; }
    }
}
