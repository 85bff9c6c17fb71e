/*
 * Helpers that raise an event without letting subscriber exceptions escape to the caller. One form
 * works synchronously, one subscriber at a time, and the other is awaited.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// Raises an event so that a failing handler is logged instead of stopping the caller or the
    /// handlers after it.
    /// </summary>
    public static class EventHandlerExtensions
    {
        public static void InvokeAndCatch<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args, ILogger logger)
        {
            if (handler == null)
            {
                return;
            }

            // Calling each delegate in the invocation list separately is what lets later
            // subscribers run after an earlier one throws. A plain invoke would stop at the first
            // exception.
            foreach (EventHandler<TEventArgs> single in handler.GetInvocationList())
            {
                try
                {
                    single(sender, args);
                }
                catch (Exception e)
                {
                    logger.LogException(e);
                }
            }
        }

        /// <summary>
        /// The whole InvokeAsync call sits inside one try. How subscribers after a failing one are
        /// treated is left to InvokeAsync, and whatever exception the await surfaces is logged.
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
