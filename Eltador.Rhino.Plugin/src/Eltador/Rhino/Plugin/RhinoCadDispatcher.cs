namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Threading;

  using global::Rhino;

  /// <summary>
  /// Runs work on Rhino's thread: work from Rhino's own thread runs at once, work from other threads
  /// (the renderer connection) waits for Rhino's next idle.
  /// </summary>
  public class RhinoCadDispatcher : CadDispatcher, ICadDispatcher
  {
    private readonly int _rhinoThreadId = Environment.CurrentManagedThreadId;

    public RhinoCadDispatcher(ILogger logger)
      : base(new InlineDispatcher(), DispatchMode.Manual, new DispatchQueue(), logger)
    {
      RhinoApp.Idle += OnIdle;
    }

    public bool CheckAccess() => Environment.CurrentManagedThreadId == _rhinoThreadId;

    public Task InvokeAsync(Action action) => InvokeAsync(action, DispatchSource.External);

    public Task<T> InvokeAsync<T>(Func<T> action) => InvokeAsync(action, DispatchSource.External);

    protected override void Stage(IGuardedAction guardedAction)
    {
      base.Stage(guardedAction);
      if (CheckAccess())
      {
        Dispatch();
      }
    }

    private void OnIdle(object sender, EventArgs e) => Dispatch();

    protected override void Dispose(bool disposing)
    {
      RhinoApp.Idle -= OnIdle;
      base.Dispose(disposing);
    }

    /// <summary>
    /// Dispatch already runs on Rhino's thread, so completions run where they are raised.
    /// </summary>
    private sealed class InlineDispatcher : IOperatingSystemDispatcher
    {
      public void Invoke(Action action) => action();
    }
  }
}
