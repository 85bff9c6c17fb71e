using System;
using System.Threading.Tasks;

namespace Eltador
{
    /// <summary>
    /// Raising of asynchronous events whose handlers must not break the caller.
    /// </summary>
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Like InvokeAsync, but an exception from a handler or from the work it added is logged, not rethrown.
        /// </summary>
        public static async Task InvokeAndCatchAsync<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args, ILogger logger)
            where TEventArgs : AsyncEventArgs
        {
            try
            {
                await handler.InvokeAsync(sender, args);
            }
            catch (Exception e)
            {
                logger.LogException(e);
            }
        }
    }
}
