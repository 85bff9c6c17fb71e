using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Async
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Raised for every task before it is awaited; handlers run synchronously on the calling
        /// thread.
        /// </summary>
        internal static event Action<Task> OnFireAndForget;
        /// <summary>
        /// Fires a <see cref="Task"/> async in the background and does not wait for it to complete. Use with caution!
        /// Async Voids can be part of an app crash, because exceptions are rethrown at their scope which eventually leads
        /// to crashes in the COM <see cref="SynchronizationContext"/>. Always provide an <see cref="Action{Exception}"/>
        /// that handles exceptions.
        /// </summary>
        public static async void FireAndForget(this Task task, Action<Exception> exceptionHandler, bool continueOnCapturedContext = true)
        {
            try
            {
                OnFireAndForget?.Invoke(task); // internal instrumentation to aid in debugging hanging tasks
                // With continueOnCapturedContext false, exceptionHandler may run on a thread-pool
                // thread.
                await task.ConfigureAwait(continueOnCapturedContext);
            }
            catch (OperationCanceledException)
            {
                // The user requested to cancel something, we can ignore them.
            }
            catch (Exception e)
            {
                // Cancellations never reach here; anything thrown by the handler itself escapes
                // the async void.
                exceptionHandler(e);
            }
        }
    }
}
