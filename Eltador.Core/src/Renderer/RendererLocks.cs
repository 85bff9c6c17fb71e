/*
 * Holds one shared object for callers to lock around world updates.
 */
namespace Eltador.Renderer
{
    public static class RendererLocks
    {
        #region Static Fields

        public static object WorldUpdateLock { get; } = new object();

        #endregion
    }
}
