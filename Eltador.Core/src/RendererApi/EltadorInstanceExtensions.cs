/*
 * Extension helpers on IEltadorInstance. They add and remove handlers for the started and stopped
 * events through the WPF WeakEventManager, so a subscription does not by itself keep the
 * subscriber alive. They also expose a shutdown flag. The flag is a single static field shared by
 * every instance. It is set on stop request and cleared on stop, but only after
 * RegisterShuttingDownListeners has been called.
 */
using System;
using System.Windows;

using Eltador.WorldTransfer;

namespace Eltador.RendererApi
{
    public static class EltadorInstanceExtensions
    {
        private static bool _waitingForStop;

        /// <summary>
        /// The event is found by its name string, so the nameof target must stay the actual event.
        /// </summary>
        public static void AddStartedWeakEventHandler(this IEltadorInstance eltadorInstance, EventHandler<EventArgs> handler)
        {
            WeakEventManager<IEltadorInstance, EventArgs>.AddHandler(eltadorInstance, nameof(IEltadorInstance.EltadorStarted), handler);
        }

        public static void RemoveStartedWeakHandler(this IEltadorInstance eltadorInstance, EventHandler<EventArgs> handler)
        {
            WeakEventManager<IEltadorInstance, EventArgs>.RemoveHandler(eltadorInstance, nameof(IEltadorInstance.EltadorStarted), handler);
        }

        public static void AddStoppedWeakEventHandler(this IEltadorInstance eltadorInstance, EventHandler<EventArgs> handler)
        {
            WeakEventManager<IEltadorInstance, EventArgs>.AddHandler(eltadorInstance, nameof(IEltadorInstance.EltadorStopped), handler);
        }

        public static void RemoveStoppedWeakHandler(this IEltadorInstance eltadorInstance, EventHandler<EventArgs> handler)
        {
            WeakEventManager<IEltadorInstance, EventArgs>.RemoveHandler(eltadorInstance, nameof(IEltadorInstance.EltadorStopped), handler);
        }

        /// <summary>
        /// These lambdas are ordinary strong subscriptions. Each call adds another pair of
        /// handlers, and every pair writes the same shared static flag.
        /// </summary>
        public static void RegisterShuttingDownListeners(this IEltadorInstance instance)
        {
            instance.EltadorStopRequested += (sender, args) => { _waitingForStop = true; };
            instance.EltadorStopped += (sender, args) => { _waitingForStop = false; };
        }

        /// <summary>
        /// Ignores its argument and reads the shared flag. It returns false if listeners were never
        /// registered.
        /// </summary>
        public static bool IsShuttingDown(this IEltadorInstance instance)
        {
            return _waitingForStop;
        }
    }
}
