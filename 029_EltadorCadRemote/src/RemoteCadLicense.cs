using System;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

/// <summary>
/// Implements remote proxy functionality for <see cref="ICadLicense"/> functionality.
/// </summary>
public class RemoteCadLicense : RemoteProxy<ICadLicense>, ICadLicense {
    /// <summary>
    /// Both events are forwarded separately, each under its own method id, so the two requests
    /// never share a channel.
    /// </summary>
    public event EventHandler<AsyncEventArgs>? OpenEltadorStoreRequested;
    public event EventHandler<AsyncEventArgs>? OpenUserAreaRequested;

    public static void Configure(IRemoteLogicConfigurator logic) {
        // Each Event call needs a distinct method id; reusing one would route both requests to the
        // same handler.
        logic.DefineType<ICadLicense, RemoteCadLicense>()
             .Factory()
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
