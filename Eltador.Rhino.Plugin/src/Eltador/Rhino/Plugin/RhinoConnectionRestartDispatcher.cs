namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad.Remote;

  /// <summary>
  /// Restarts of the renderer connection run on Rhino's thread, like the first start.
  /// </summary>
  public class RhinoConnectionRestartDispatcher : ICadConnectionRestartDispatcher
  {
    private readonly ICadDispatcher _dispatcher;

    public RhinoConnectionRestartDispatcher(ICadDispatcher dispatcher) => _dispatcher = dispatcher;

    public Task<T> InvokeAsync<T>(Func<T> restartConnection) => _dispatcher.InvokeAsync(restartConnection);
  }
}
