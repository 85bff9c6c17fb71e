/*
 * Runs a connection restart through the CAD dispatcher only after the synchronized event queue has
 * been flushed, and returns the restart's result as a task.
 */
using System;
using System.Threading.Tasks;

using Eltador.Async;
using Eltador.Cad.Remote;
using Eltador.Threading;

namespace Eltador.Revit.Plugin.Revit
{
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
            return _dispatcher.InvokeAsync(() =>
            {
                // Blocks inside the dispatched callback until queued events are flushed, so the
                // restart never runs ahead of them; a flush exception is rethrown here and
                // restartConnection is skipped.
                _eventQueue.FlushAsync().GetAwaiter().GetResult();
                return restartConnection();
            });
        }
    }
}
