using System.Collections.Generic;

namespace Eltador.Threading
{
    /// <summary>
    /// Writes above action InvokeAsync() into a locked container so that they can be read out at the end by above
    /// methods when it can invoke safely on CAD thread.
    /// </summary>
    public interface IDispatchTaskContainer
    {
        /// <summary>
        /// writes action to locked buffer.
        /// </summary>
        void Stage(IGuardedAction guardedAction);
        /// <summary>
        /// reads the locked buffer, removes read items, writes them to locked result.
        /// </summary>
        IEnumerable<IGuardedAction> GetTasks();
        /// <summary>
        /// checks whether it's empty in a thread safe way
        /// </summary>
        bool IsEmpty { get; }
        /// <summary>
        /// Exposed so callers can hold the lock across several calls, such as checking IsEmpty and
        /// then reading tasks.
        /// </summary>
        object Lock { get; }
    }
}
