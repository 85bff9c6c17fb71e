using System.Threading.Tasks;

namespace Eltador.Execution {
    /// <summary>
    /// Abstraction over the GUI-thread dispatcher so code can marshal work without a direct
    /// dependency. It extends IEquatable, so implementations are expected to compare dispatchers by
    /// identity of the thread or queue they wrap rather than by reference. Invoke blocks the caller
    /// until the delegate has run on the GUI thread, whereas InvokeAsync returns once the delegate
    /// is posted. InvokeAsyncIfNecessary is documented to deadlock when called from the dispatcher
    /// thread, so callers should test CheckAccess first. StartBackgroundTimer runs its action on a
    /// background thread, not the GUI thread, so that action must marshal back through Invoke
    /// before touching UI objects. Long-running callers should poll HasShutdownStarted and stop
    /// queuing work once it is true.
    /// </summary>
    public interface IDispatcher : System.IEquatable <IDispatcher> {
        /// <summary>
        ///     Invokes the specified Action synchronously on the GUI thread.
        /// </summary>
        /// <param name="action"> A delegate to a method that takes no arguments and does not return a value. </param>
        void Invoke(System.Action action);
        
        /// <summary>
        ///     Invokes the specified Func synchronously on the GUI thread.
        /// </summary>
        /// <param name="func"> A function to call. Takes no parameters, returns a value of specified type. </param>
        /// <returns> The return value of <paramref name="func"/>. </returns>
        T Invoke <T>(System.Func <T> func);

        /// <summary>
        ///     Invokes the specified Delegate asynchronously on the associated Dispatcher. <br/>
        ///     Returns when the Action has been posted to the <see cref="System.Windows.Threading.Dispatcher"/> event
        ///     queue.
        /// </summary>
        /// <param name="action"> A delegate to a method that takes no arguments and does not return a value. </param>
        Task InvokeAsync(System.Action action);
        
        /// <summary>
        ///     Invokes the specified delegate asynchronously on the associated Dispatcher. <br/>
        ///     Returns when the delegate has been posted to the <see cref="System.Windows.Threading.Dispatcher"/> event
        ///     queue.
        /// </summary>
        /// <typeparam name="T"> The result type of <paramref name="func"/>. </typeparam>
        /// <param name="func"> A delegate to a method that takes no arguments and returns a value. </param>
        /// <returns> A <see cref="Task{T}">Task that holds the return value of the method that is represented by <paramref name="func"/>        parameter </see>. </returns>
        Task <T> InvokeAsync <T>(System.Func <T> func);

        /// <summary>
        ///     Necessary when we need to run something on the <see cref="System.Windows.Threading.Dispatcher"/> to avoid
        ///     cross-thread exceptions. <br/>
        ///     WOULD DEADLOCK if is called from within the <see cref="System.Windows.Threading.Dispatcher"/> thread.
        /// </summary>
        /// <param name="action">
        ///     A delegate to a method that takes no arguments and does not return a value.
        /// </param>
        /// <returns>
        ///     A <see cref="Task{T}">Task that represents the work done by the method represented by
        ///     <paramref name="action"/>        parameter </see>.
        /// </returns>
        Task InvokeAsyncIfNecessary(System.Action action);

        /// <summary>
        ///     Determines whether the calling thread has access to this <see cref="System.Windows.Threading.Dispatcher"/>.
        /// </summary>
        /// <returns>
        ///     true if the calling thread has access to this <see cref="System.Windows.Threading.Dispatcher"/>; otherwise
        ///     false.
        /// </returns>
        bool CheckAccess();

        /// <summary>
        ///     Determines whether the calling thread is the thread associated with this dispatcher.  If not, throws System.InvalidOperationException.
        /// </summary>
        void VerifyAccess();

        /// <summary>
        ///     Initiates a background timer that will periodically execute a piece of code given by the delegate.
        /// </summary>
        /// <param name="interval"> delay between two consequent actions </param>
        /// <param name="action"> An action, that will be executed on the timer tick, on background thread. </param>
        /// <returns> Disposable object to interrupt the timer. Stops the timer upon disposing. </returns>
        System.IDisposable StartBackgroundTimer(System.TimeSpan interval, System.Action action);

        /// <summary>
        ///     True, if shutdown has been initiated. Dispatcher needs to be shut down at the end.<br/>
        ///     No more events are allowed to be added to the queue.<br />
        ///     Real-Time must check this parameter periodically and finish its long-running tasks gracefully, if
        ///     necessary.
        /// </summary>
        bool HasShutdownStarted {
            // Read-only; once true, new work posted to the queue is not accepted.
            get;
        }
    }
}
