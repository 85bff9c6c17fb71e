/*
 * BinaryReader that uses UTF-8 and carries the remote context so ids can be resolved. It also
 * collects background tasks that reads start, so the caller can await them once reading is done.
 */
namespace Eltador.Remote
{
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;

    public class RemoteBinaryReader : BinaryReader
    {
        private readonly List<Task> _backgroundTasks = new List<Task>();

        public IRemoteContext Context { get; }

        public RemoteBinaryReader(IRemoteContext context, Stream input, bool suppressDisposal)
            : base(input, Encoding.UTF8, suppressDisposal)
        {
            Context = context;
        }

        public void AddBackgroundTask(Task? task)
        {
            if (task != null)
                _backgroundTasks.Add(task);
        }

        public async Task WaitForBackgroundTasksAsync()
        {
            // Repeats until a snapshot comes back empty, so tasks added while earlier ones were
            // being awaited are awaited as well.
            while (TryGetTasks(out var tasks))
                await Task.WhenAll(tasks).ConfigureAwait(false);
        }

        private bool TryGetTasks(out Task[] tasks)
        {
            tasks = _backgroundTasks.ToArray();
            if (tasks.Length == 0)
                return false;
            // The list is cleared only after copying, so each task is awaited in exactly one
            // round.
            _backgroundTasks.Clear();
            return true;
        }
    }
}
