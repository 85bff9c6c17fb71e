/*
 * Describes the Rhino host to the renderer side: its fixed name and brand, version text, main
 * window handle, and a way to queue work in the API context. The renderer version and app user
 * model ID are only held in memory. They stay null until their setters run and are never written
 * to Rhino.
 */
namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;

  using global::Rhino;

  /// <summary>
  /// The Rhino host: name, version, main window and API access.
  /// </summary>
  public class RhinoEnvironment : ICadEnvironment
  {
    private readonly ICadDispatcher _dispatcher;

    public RhinoEnvironment(ICadDispatcher dispatcher, RhinoVersion version)
    {
      _dispatcher = dispatcher;
      CadVersionInformation = new RhinoVersionInformation(version);
    }

    public HostCad HostCad => HostCad.Rhino;
    public string HostBrandName => "Rhino";
    public ICadVersionInformation CadVersionInformation { get; }
    public string EltadorVersion { get; private set; }
    public string HostAppUserModelId { get; private set; }

    public event EventHandler<AsyncEventArgs> HostApplicationActivated;
    public event EventHandler<AsyncEventArgs> HostApplicationDeactivated;
    public event EventHandler<AsyncEventArgs> BlockedApiAccessDetected;
    public event EventHandler<AsyncEventArgs> ApiAccessAvailable;

    public Task SetEltadorVersionAsync(string version)
    {
      EltadorVersion = version;
      return Task.CompletedTask;
    }

    public Task<string> GetHostAppUserModelIdAsync() => Task.FromResult(HostAppUserModelId);

    public Task SetHostAppUserModelIdAsync(string appId)
    {
      HostAppUserModelId = appId;
      return Task.CompletedTask;
    }

    public nint GetHostWindowHandle() => RhinoApp.MainWindowHandle();

    /// <summary>
    /// Always returns false; this host never grants the foreground to another process.
    /// </summary>
    public Task<bool> AllowSetForegroundWindowAsync(int processId) => Task.FromResult(false);

    public Task ActivateHostApplicationAsync() => Task.CompletedTask;

    /// <summary>
    /// Queues an empty action on the dispatcher. The task completes once the dispatcher has run it,
    /// so awaiting it waits for the dispatcher to take work.
    /// </summary>
    public Task ExecuteNopInApiContextAsync() => _dispatcher.InvokeAsync(() => { });

    private sealed class RhinoVersionInformation : ICadVersionInformation
    {
      private readonly RhinoVersion _version;

      public RhinoVersionInformation(RhinoVersion version) => _version = version;

      /// <summary>
      /// A negative build is clamped to 0, so major 8, minor 5, build -1 gives "8.5.0". The
      /// informational string prints the version unchanged.
      /// </summary>
      public string ToSemanticString() => $"{_version.Version.Major}.{_version.Version.Minor}.{Math.Max(0, _version.Version.Build)}";

      public string ToInformationalString() => $"Rhino {_version.Version}";
    }
  }
}
