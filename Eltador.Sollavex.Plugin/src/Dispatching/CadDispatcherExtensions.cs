/*
 * Helpers that run an action through the CAD dispatcher and then flush the synchronized event
 * queue, with the flush started inside the dispatched call.
 */
using Eltador.Async;
using Eltador.Cad.Documents;
using Eltador.Threading;

namespace Eltador.Sollavex.Plugin.Dispatching;

public static class CadDispatcherExtensions
{
    public static async Task InvokeAndFlushAsync(this ISollavexCadDispatcher dispatcher,
        ISynchronizedEventQueue eventQueue, ICadDocument? document,
        Action action, DispatchSource dispatchSource)
    {
        async Task InternalAction()
        {
            action();

            await eventQueue.FlushAsync();
        }

        if (document is not null)
        {
            // The dispatched function is async, so the outer await waits for the dispatch and the
            // inner one for the action plus flush; a null document falls back to any document.
            await await dispatcher.InvokeAsync(document, InternalAction, dispatchSource);
        }
        else
        {
            await await dispatcher.InvokeOnAnyDocumentAsync(InternalAction, dispatchSource);
        }
    }

    public static async Task<T> InvokeAndFlushAsync<T>(this ISollavexCadDispatcher dispatcher,
        ISynchronizedEventQueue eventQueue,
        ICadDocument document,
        Func<T> action, DispatchSource dispatchSource)
    {
        var (result, flushTask) =
            await dispatcher.InvokeAsync(document, InternalAction, dispatchSource);

        // The flush was started inside the dispatched call but is awaited here; if action throws,
        // FlushAsync is never started.
        await flushTask;

        return result;

        (T, Task) InternalAction()
        {
            return (action(), eventQueue.FlushAsync());
        }
    }
}
