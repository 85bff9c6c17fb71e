/*
 * Extension methods that turn ILiveViewport setters into work published on an
 * ISynchronizedEventQueue, with each call passing a delegate that awaits the matching async
 * viewport method. The caller returns without waiting, and the change is applied only when the
 * queue runs that delegate.
 */
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;

namespace Eltador.Async
{
    public static class LiveViewportExtensions
    {
        public static void SetAreLiveUpdatesRequested(
            this ILiveViewport liveViewport,
            ISynchronizedEventQueue eventQueue,
            bool areLiveUpdatesRequested
        )
        {
            // The flag is captured by the lambda, so each call queues its own update with its own
            // value.
            eventQueue.Publish(async () => await liveViewport.SetAreLiveUpdatesRequestedAsync(areLiveUpdatesRequested));
        }

        public static void SetAreLiveUpdatesBlockedByCad(
            this ILiveViewport liveViewport,
            ISynchronizedEventQueue eventQueue,
            bool areLiveUpdatesBlockedByCad
        )
        {
            eventQueue.Publish(
                async () => await liveViewport.SetAreLiveUpdatesBlockedByCadAsync(areLiveUpdatesBlockedByCad));
        }

        public static void SetCameraSyncState(
            this ILiveViewport liveViewport,
            ISynchronizedEventQueue eventQueue,
            bool isActive
            )
        {
            eventQueue.Publish(
                async () => await liveViewport.SetCameraSyncStateAsync(isActive));
        }
    }
}
