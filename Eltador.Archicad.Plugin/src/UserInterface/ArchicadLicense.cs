/*
 * Keeps the licence state most recently passed to ConfigureLicenseState. It also turns two user
 * requests, opening the store and opening the user area, into events and awaits their handlers
 * through InvokeAsync.
 */
using Eltador.Async;
using Eltador.Cad;

namespace Eltador.Archicad.Plugin.UserInterface;

public class ArchicadLicense : ICadLicense
{
    public event EventHandler<AsyncEventArgs>? OpenEltadorStoreRequested;

    public event EventHandler<AsyncEventArgs>? OpenUserAreaRequested;

    /// <summary>
    /// The licence state the renderer side last reported.
    /// </summary>
    public LicenseState LicenseState { get; private set; } = new LicenseState();

    /// <inheritdoc />
    public void ConfigureLicenseState(LicenseState licenseState)
    {
        // Replaces the whole state object without raising an event, so readers only see the new
        // state the next time they read LicenseState.
        LicenseState = licenseState;
    }

    /// <inheritdoc />
    public async Task RequestOpenEltadorStoreAsync()
    {
        await OpenEltadorStoreRequested.InvokeAsync(this, new AsyncEventArgs());
    }

    /// <inheritdoc />
    public async Task RequestOpenUserAreaAsync()
    {
        await OpenUserAreaRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
