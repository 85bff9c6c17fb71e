namespace Eltador
{
    /// <summary>
    /// Raising of events whose handlers add asynchronous work to an <see cref="AsyncEventArgs"/>.
    /// </summary>
    public static class AsyncEventHandlerExtensions
    {
        /// <summary>
        /// Calls every handler with <paramref name="args"/>, then waits for all tasks the handlers
        /// added. A null handler (no subscribers) completes at once.
        /// </summary>
        public static async Task InvokeAsync<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args)
            where TEventArgs : AsyncEventArgs
        {
            if (handler == null)
            {
                return;
            }

            handler(sender, args);
            await args.WhenAllAwaitedTasksAsync().ConfigureAwait(false);
        }
    }
}
