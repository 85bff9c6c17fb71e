using System;
using System.Runtime.Versioning;
using Eltador.Async;

namespace Eltador;

/// <summary>
/// Forwards the dispatcher's API state changes and the macOS activation changes to the events of
/// <see cref="Cad.ICadEnvironment"/>.
/// </summary>
public abstract partial class CadEnvironment
{
    private void OnBlockedApiAccessDetected(object? sender, EventArgs e) =>
        Raise(BlockedApiAccessDetected, nameof(BlockedApiAccessDetected));

    private void OnApiAccessAvailable(object? sender, EventArgs e) =>
        Raise(ApiAccessAvailable, nameof(ApiAccessAvailable));

    [SupportedOSPlatform("macos")]
    private void OnHostApplicationActivated(object? sender, EventArgs e) =>
        Raise(HostApplicationActivated, nameof(HostApplicationActivated));

    [SupportedOSPlatform("macos")]
    private void OnHostApplicationDeactivated(object? sender, EventArgs e) =>
        Raise(HostApplicationDeactivated, nameof(HostApplicationDeactivated));

    /// <summary>
    /// The source events are synchronous, so the handlers' awaited tasks run in the background and
    /// their failures are logged.
    /// </summary>
    private void Raise(EventHandler<AsyncEventArgs>? handler, string eventName)
    {
        handler?.InvokeAsync(this, new AsyncEventArgs())
            .FireAndForget(e => Logger.LogException(e, $"{eventName} handler failed"), false);
    }
}
