/*
 * Provides the host CAD's environment to the rest of the program. Derived classes supply the
 * host's identity, version and window handle, while the shared methods send their work through the
 * ICadDispatcher with DispatchSource.Internal. The constructor subscribes handlers to API-state
 * changes and, on macOS, to host activation changes, so these hooks are in place as soon as an
 * instance exists. Members marked SupportedOSPlatform must only be called after the caller has
 * checked the OS.
 */
using System.Runtime.Versioning;
using System;
using System.Threading.Tasks;
using Eltador.Cad.EmbeddedData;
using Eltador.Threading;
using Eltador.Cad;

namespace Eltador;

/// <summary>
/// Provides access to the host CAD's environment.
/// </summary>
public abstract partial class CadEnvironment : ICadEnvironment
{
    protected readonly ICadDispatcher Dispatcher;
    protected readonly ILogger Logger;

    /// <summary>
    /// Gets the <see cref="Cad.HostCad"/> of the currently running host CAD instance.
    /// </summary>
    public abstract HostCad HostCad { get; }

    /// <inheritdoc />
    public abstract string HostBrandName { get; }

    public abstract CadVersion SemanticHostVersion { get; }
    /// <summary>
    /// No conversion is needed here, because CadVersion itself implements ICadVersionInformation.
    /// </summary>
    public ICadVersionInformation CadVersionInformation => SemanticHostVersion;

    public abstract nint GetHostWindowHandle();

    protected CadEnvironment(ICadDispatcher dispatcher, ILogger logger)
    {
        Dispatcher = dispatcher;
        Logger = logger;
        
        // ApiState may be null, in which case no busy or available handlers are attached.
        if (dispatcher.ApiState is { } apiState)
        {
            apiState.BecameBusy += OnBlockedApiAccessDetected;
            apiState.BecameAvailable += OnApiAccessAvailable;
        }

        if (OperatingSystem.IsMacOS())
        {
            MacOsApplication.Activated += OnHostApplicationActivated;
            MacOsApplication.Deactivated += OnHostApplicationDeactivated;
        }
    }
    
    /// <summary>
    /// The default does nothing and returns a task that has already completed, so a host that
    /// ignores the version need not override it.
    /// </summary>
    public virtual Task SetEltadorVersionAsync(string version)
    {
        return Task.CompletedTask;
    }

    [SupportedOSPlatform("windows6.1")]
    public async Task<string> GetHostAppUserModelIdAsync()
    {
        return await Dispatcher.InvokeAsync(AppUserModel.GetAppUserModelId, DispatchSource.Internal);
    }

    [SupportedOSPlatform("windows6.1")]
    public async Task SetHostAppUserModelIdAsync(string appId)
    {
        await Dispatcher.InvokeAsync(() => AppUserModel.SetAppUserModelId(appId), DispatchSource.Internal);
    }

    [SupportedOSPlatform("macos")]
    public event EventHandler<AsyncEventArgs>? HostApplicationActivated;

    [SupportedOSPlatform("macos")]
    public event EventHandler<AsyncEventArgs>? HostApplicationDeactivated;

    [SupportedOSPlatform("macos")]
    public async Task ActivateHostApplicationAsync()
    {
        await Dispatcher.InvokeAsync(MacOsApplication.Activate, DispatchSource.Internal);
    }

    [SupportedOSPlatform("windows5.0")]
    public Task<bool> AllowSetForegroundWindowAsync(int processId)
    {
        // This runs on the calling thread rather than through the dispatcher and wraps the result
        // in a finished task.
        return Task.FromResult(RendererWindowingTools.AllowSetForegroundWindow(processId));
    }

    public event EventHandler<AsyncEventArgs>? BlockedApiAccessDetected;
    public event EventHandler<AsyncEventArgs>? ApiAccessAvailable;
    
    public Task ExecuteNopInApiContextAsync()
    {
        // Sending an empty action lets a caller await the dispatcher reaching this point in the
        // API context.
        return Dispatcher.InvokeAsync(() => { }, DispatchSource.Internal);
    }
}
