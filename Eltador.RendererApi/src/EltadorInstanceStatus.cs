namespace Eltador.RendererApi
{
    /// <summary>
    /// Should match the constants in <see cref="IEltadorApiHandle">Execution Lifetime<see/>.
    /// </summary>
    internal enum EltadorInstanceStatus
    {
        /// <summary>
        /// The order sets the values (0..3) that must match the lifetime constants.
        /// </summary>
        STOPPED,
        STARTING,
        RUNNING,
        STOP_REQUESTED
    }
}
