/*
 * Runs a connection restart on the CAD dispatcher, first flushing the synchronized event queue so
 * that pending events are processed before the connection is rebuilt.
 */
using System;
using System.Threading.Tasks;
using Eltador.Async;
using Eltador.Cad.Remote;
using Eltador.Threading;

namespace Eltador.Archicad.Plugin
{
  public class CadConnectionRestartDispatcher : ICadConnectionRestartDispatcher
  {
    #region members

    private readonly ICadDispatcher _dispatcher;
    private readonly ISynchronizedEventQueue _eventQueue;

    #endregion members

    #region methods

    public CadConnectionRestartDispatcher(ICadDispatcher dispatcher, ISynchronizedEventQueue eventQueue)
    {
      _dispatcher = dispatcher;
      _eventQueue = eventQueue;
    }

    public Task<T> InvokeAsync<T>(Func<T> restartConnection)
    {
      T RestartConsumerDispatched()
      {
        // Blocks the dispatcher thread until the flush finishes, so the restart never overlaps
        // with queued events.
        _eventQueue.FlushAsync().GetAwaiter().GetResult();
        return restartConnection();
      }
      return _dispatcher.InvokeAsync(RestartConsumerDispatched, DispatchSource.External);
    }

    #endregion methods
  }
}
