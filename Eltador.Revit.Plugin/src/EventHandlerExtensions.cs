using System;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Raising of plain events whose handlers must not break the caller.
    /// </summary>
    public static class EventHandlerExtensions
    {
        /// <summary>
        /// Calls every handler in turn on the calling thread; what one throws is logged and the next one still runs.
        /// </summary>
        public static void InvokeAndCatch<TEventArgs>(this EventHandler<TEventArgs> handler, object sender, TEventArgs args, ILogger logger)
        {
            if (handler == null)
            {
                return;
            }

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
    }
}
