/*
 * Runs a connection-restart callback on the CAD dispatcher, first draining the synchronized event
 * queue, and hands back the callback's value as the task result.
 */
using Eltador.Async;
using Eltador.Cad.Remote;
using Eltador.Threading;

using System;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin;

public class CadConnectionRestartDispatcher : ICadConnectionRestartDispatcher
{
    private readonly ICadDispatcher _dispatcher;
    private readonly ISynchronizedEventQueue _eventQueue;

    public CadConnectionRestartDispatcher(ICadDispatcher dispatcher, ISynchronizedEventQueue eventQueue)
    {
        _dispatcher = dispatcher;
        _eventQueue = eventQueue;
    }

    public Task<T> InvokeAsync<T>(Func<T> restartConnection)
    {
        return _dispatcher.InvokeAsync(() => {
            // Blocks the dispatcher's thread until the flush finishes, so restartConnection runs
            // only after the queue is drained; a failed flush throws here and skips the restart.
            _eventQueue.FlushAsync().GetAwaiter().GetResult();
            return restartConnection();
        });
    }
}
