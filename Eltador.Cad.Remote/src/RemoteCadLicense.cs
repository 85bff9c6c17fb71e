/*
 * Carries the license state and two request events between processes. Calling
 * ConfigureLicenseState on the proxy packs the four flags of LicenseState into a remote call. The
 * host-side handler registered in Configure unpacks those flags and passes a new LicenseState to
 * the real object. Each of the two events is wired by its own method id with add, remove and
 * delegate lambdas.
 */
using System;
using System.Threading.Tasks;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

/// <summary>
/// Implements remote proxy functionality for <see cref="ICadLicense"/> functionality.
/// </summary>
public class RemoteCadLicense : RemoteProxy<ICadLicense>, ICadLicense {
    public event EventHandler<AsyncEventArgs>? OpenEltadorStoreRequested;
    public event EventHandler<AsyncEventArgs>? OpenUserAreaRequested;

    /// <summary>
    /// The host's answer is not awaited: the caller only pushes the state.
    /// </summary>
    public void ConfigureLicenseState(LicenseState licenseState) => _ = ConfigureLicenseStateAsync(licenseState);

    private async Task ConfigureLicenseStateAsync(LicenseState licenseState) {
        using var call = InitializeMethodCall(MethodIds.Cad_License_ConfigureLicenseState);
        // The flags are written in a fixed order that OnConfigureLicenseStateAsync reads back, so
        // adding or reordering a flag means changing both places.
        call.Request.Write(licenseState.ShowStore);
        call.Request.Write(licenseState.IsFeatureScreenshotAvailable);
        call.Request.Write(licenseState.IsFeatureStartEltadorAvailable);
        call.Request.Write(licenseState.IsUserLoggedIn);
        await call.CallAsync();
    }

    private static Task OnConfigureLicenseStateAsync(ICadLicense target, RemoteBinaryReader request, RemoteBinaryWriter response) {
        // Object initializers run in textual order, so each ReadBoolean picks up the flag written
        // at the same position by the caller.
        target.ConfigureLicenseState(new LicenseState {
            ShowStore = request.ReadBoolean(),
            IsFeatureScreenshotAvailable = request.ReadBoolean(),
            IsFeatureStartEltadorAvailable = request.ReadBoolean(),
            IsUserLoggedIn = request.ReadBoolean()
        });
        // Nothing is written to the response, and the handler completes synchronously.
        return Task.CompletedTask;
    }

    public static void Configure(IRemoteLogicConfigurator logic) {
        // Binds the ConfigureLicenseState method id to its host-side handler, and the store and
        // user-area method ids to their events.
        logic.DefineType<ICadLicense, RemoteCadLicense>()
             .Factory()
             .Method(MethodIds.Cad_License_ConfigureLicenseState, OnConfigureLicenseStateAsync)
             .Event(MethodIds.Cad_License_OpenEltadorStoreRequested, 
                   (ICadLicense target, EventHandler<AsyncEventArgs> handler) => {
                       target.OpenEltadorStoreRequested += handler;
                   },
                   (ICadLicense target, EventHandler<AsyncEventArgs> handler) => {
                       target.OpenEltadorStoreRequested -= handler;
                   },
                   target => target.OpenEltadorStoreRequested)
             .Event(MethodIds.Cad_License_OpenUserAreaRequested,
                       (ICadLicense target, EventHandler<AsyncEventArgs> handler) => {
                           target.OpenUserAreaRequested += handler;
                       },
                       (ICadLicense target, EventHandler<AsyncEventArgs> handler) => {
                           target.OpenUserAreaRequested -= handler;
                       },
                       target => target.OpenUserAreaRequested);
    }
}
