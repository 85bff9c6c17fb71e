/*
 * Runs TPL tasks on the thread owned by an IDispatcher. Queued tasks are posted through
 * InvokeAsync. A task runs inline only when the calling thread already has dispatcher access.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Eltador.Execution;
using JetBrains.Annotations;

namespace Eltador
{
    public class EltadorDispatcherTaskScheduler : TaskScheduler
    {
        [NotNull] private readonly IDispatcher _dispatcher;

        public EltadorDispatcherTaskScheduler([NotNull] IDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <inheritdoc />
        protected override IEnumerable<Task> GetScheduledTasks()
        {
            //we don't want to show all the tasks
            return null;
        }

        /// <inheritdoc />
        protected override void QueueTask(Task task)
        {
            _dispatcher.InvokeAsync(() => TryExecuteTask(task));
        }

        /// <inheritdoc />
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Returning false makes the TPL queue the task instead, so it never runs synchronously
            // on a thread without dispatcher access.
            if (!_dispatcher.CheckAccess())
            {
                return false;
            }

            return TryExecuteTask(task);
        }
    }
}
