namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// Defines the time / priority of enqueued operation.
    /// </summary>
    public enum OperationSchedule
    {
        /// <summary>
        /// Queued operations are executed in the background using the lowest priority.
        /// </summary>
        Queued,

        /// <summary>
        /// Immediate operations are executed on the dispatcher thread with application input priority.
        /// </summary>
        Immediately
    }
}
