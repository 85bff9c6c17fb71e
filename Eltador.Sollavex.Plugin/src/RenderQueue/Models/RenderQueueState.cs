namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    ///  Defines the state of the render queue.
    /// </summary>
    public enum RenderQueueState
    {
        /// <summary>
        /// Render queue is started.
        /// </summary>
        Initialized = 0,

        /// <summary>
        /// Render queue isn't started.
        /// </summary>
        NotInitialized = 1,

        /// <summary>
        /// Render queue is open.
        /// </summary>
        Open = 2,

        /// <summary>
        /// Document can't be accessed.
        /// </summary>
        DocumentInaccessible = 3,

        /// <summary>
        /// A close is requested.
        /// </summary>
        CloseRequested = 4,

        /// <summary>
        /// Render queue is closed.
        /// </summary>
        Closed = 5
    }
}
