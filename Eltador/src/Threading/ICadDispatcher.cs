
using System;
using System.Threading.Tasks;

namespace Eltador.Threading
{
    /// <summary>
    /// Handles incoming external requests from UI COM thread and passes it to CAD object model.
    /// </summary>
    public interface ICadDispatcher : IDisposable
    {
        /// <summary>
        /// Passes requests to the CAD API, blocks others while it is handling one and notifies which state the dispatcher is in.
        /// </summary>
        ICadApiState ApiState { get; }

        /// <summary>
        /// Passes requests from UI thread to CAD API, called via Command Runners in UI thread. *
        /// </summary>
        /// <param name="action">request provided by the UI thread that we execute on CAD thread</param>
        /// <param name="dispatchSource">whether request is from command runner or watchdog</param>
        Task InvokeAsync(Action action, DispatchSource dispatchSource);

        /// <summary>
        /// Like above but with return type. *
        /// </summary>
        Task<T> InvokeAsync<T>(Func<T> func, DispatchSource dispatchSource);
    }
}
