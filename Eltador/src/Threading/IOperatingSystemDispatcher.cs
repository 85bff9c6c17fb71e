using System;

namespace Eltador.Threading
{
    /// <summary>
    /// Abstraction over the Windows Message Loop. It _must not_ be used on the CAD API thread.
    /// </summary>
    public interface IOperatingSystemDispatcher
    {
        /// <summary>
        /// Returns void, so completion and errors are not reported through a task.
        /// </summary>
        void Invoke(Action action);
    }
}
