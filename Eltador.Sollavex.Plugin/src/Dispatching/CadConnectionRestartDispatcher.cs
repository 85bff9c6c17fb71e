/*
 * Runs a connection restart callback on the CAD dispatcher after first draining the synchronized
 * event queue, and hands the callback's result back as a task.
 */
using Eltador.Async;
using Eltador.Cad.Remote;

namespace Eltador.Sollavex.Plugin.Dispatching;

public class CadConnectionRestartDispatcher : ICadConnectionRestartDispatcher
{
    private readonly ISollavexCadDispatcher _dispatcher;

    private readonly ISynchronizedEventQueue _eventQueue;

    public CadConnectionRestartDispatcher(ISollavexCadDispatcher dispatcher, ISynchronizedEventQueue eventQueue)
    {
        _dispatcher = dispatcher;
        _eventQueue = eventQueue;
    }

    public Task<T> InvokeAsync<T>(Func<T> restartConnection)
    {
        return _dispatcher.InvokeOnAnyDocumentAsync(InternalRestart, Threading.DispatchSource.Internal);

        T InternalRestart()
        {
            // Blocks the dispatched call until pending events are flushed, so they are handled
            // before the connection is restarted.
            _eventQueue.FlushAsync().GetAwaiter().GetResult();

            return restartConnection();
        }
    }
}
