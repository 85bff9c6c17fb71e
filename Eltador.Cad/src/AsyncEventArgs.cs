namespace Eltador
{
    /// <summary>
    /// Event data whose handlers may start asynchronous work. A handler hands its task to
    /// <see cref="AddAwaitedTask"/>, and the raiser awaits all of them through
    /// <see cref="AsyncEventHandlerExtensions.InvokeAsync{TEventArgs}"/>.
    /// </summary>
    public class AsyncEventArgs : EventArgs
    {
        private readonly List<Task> _awaitedTasks = new();

        /// <summary>
        /// Adds a task that the raiser of the event waits for before the invocation completes.
        /// </summary>
        public void AddAwaitedTask(Task task)
        {
            ArgumentNullException.ThrowIfNull(task);

            lock (_awaitedTasks)
            {
                _awaitedTasks.Add(task);
            }
        }

        /// <summary>
        /// Waits for every task added so far; a failed task rethrows its exception.
        /// </summary>
        internal Task WhenAllAwaitedTasksAsync()
        {
            Task[] tasks;
            lock (_awaitedTasks)
            {
                tasks = _awaitedTasks.ToArray();
            }

            return Task.WhenAll(tasks);
        }
    }
}
