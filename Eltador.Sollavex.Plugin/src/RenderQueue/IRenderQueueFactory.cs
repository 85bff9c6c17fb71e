namespace Eltador.Sollavex.Plugin.RenderQueue
{
    /// <summary>
    /// Render queue factory that creates the render queue.
    /// </summary>
    public interface IRenderQueueFactory
    {
        /// <summary>
        /// Creates the render queue with a specific id for the document.
        /// </summary>
        /// <returns>IRenderQueue instance.</returns>
        IRenderQueue CreateRenderQueue(ISollavexDocument document);
    }
}
