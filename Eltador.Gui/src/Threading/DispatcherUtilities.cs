using System.Threading.Tasks;
using System.Windows.Threading;

namespace Eltador.Threading
{
    public static class DispatcherUtilities
    {
        /// <summary>
        /// Waits for the task on the UI thread without blocking it: the current dispatcher keeps
        /// processing messages (so work the task posts to this thread can run) until the task ends.
        /// A faulted task's exception is thrown here.
        /// </summary>
        public static void RunCurrentDispatcherUntilTaskCompletes(this Task task)
        {
            if (!task.IsCompleted)
            {
                var frame = new DispatcherFrame();
                task.ContinueWith(_ => frame.Continue = false, TaskScheduler.Default);
                Dispatcher.PushFrame(frame);
            }

            task.GetAwaiter().GetResult();
        }
    }
}
