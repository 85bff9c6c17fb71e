using System.Runtime.Versioning;

namespace Eltador.Cad;

/// <summary>
/// Information about, and access to, the process and windows of the CAD host.
/// </summary>
public interface ICadEnvironment
{
    /// <summary>
    /// Gets which CAD hosts the plug-in.
    /// </summary>
    HostCad HostCad { get; }

    /// <summary>
    /// Gets the brand name of the host, for display.
    /// </summary>
    string HostBrandName { get; }

    /// <summary>
    /// Gets the version of the host.
    /// </summary>
    ICadVersionInformation CadVersionInformation { get; }

    /// <summary>
    /// Tells the host which Eltador version runs.
    /// </summary>
    Task SetEltadorVersionAsync(string version);

    [SupportedOSPlatform("windows6.1")]
    Task<string?> GetHostAppUserModelIdAsync();

    [SupportedOSPlatform("windows6.1")]
    Task SetHostAppUserModelIdAsync(string? appId);

    /// <summary>
    /// Gets the handle of the main window of the host.
    /// </summary>
    nint GetHostWindowHandle();

    /// <summary>
    /// Allows the process with the given id to bring its windows to the foreground.
    /// </summary>
    [SupportedOSPlatform("windows5.0")]
    Task<bool> AllowSetForegroundWindowAsync(int processId);

    [SupportedOSPlatform("macos")]
    event EventHandler<AsyncEventArgs>? HostApplicationActivated;

    [SupportedOSPlatform("macos")]
    event EventHandler<AsyncEventArgs>? HostApplicationDeactivated;

    [SupportedOSPlatform("macos")]
    Task ActivateHostApplicationAsync();

    /// <summary>
    /// Raised when a call into the CAD's API is blocked, e.g. by a modal dialog of the host.
    /// </summary>
    event EventHandler<AsyncEventArgs>? BlockedApiAccessDetected;

    /// <summary>
    /// Raised when the CAD's API can be called again after <see cref="BlockedApiAccessDetected"/>.
    /// </summary>
    event EventHandler<AsyncEventArgs>? ApiAccessAvailable;

    /// <summary>
    /// Runs an empty action in the CAD's API context; completes once the API is accessible.
    /// </summary>
    Task ExecuteNopInApiContextAsync();
}
