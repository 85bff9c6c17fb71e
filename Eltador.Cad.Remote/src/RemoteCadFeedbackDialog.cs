/*
 * Exposes the feedback dialog's request event across the remote boundary by registering the proxy
 * type with a plain factory and a single event.
 */
using System;
using Eltador.Remote;

namespace Eltador.Cad.Remote;

/// <summary>
/// Implements remote proxy functionality for <see cref="ICadFeedbackDialog"/> functionality.
/// </summary>
public class RemoteCadFeedbackDialog : RemoteProxy<ICadFeedbackDialog>, ICadFeedbackDialog {
    public event EventHandler<AsyncEventArgs>? OpenFeedbackDialogRequested;

    public static void Configure(IRemoteLogicConfigurator logic) {
        logic.DefineType<ICadFeedbackDialog, RemoteCadFeedbackDialog>()
            .Factory()
            .Event(MethodIds.Cad_FeedbackDialog_OpenFeedbackDialogRequested,
                   (ICadFeedbackDialog target, EventHandler<AsyncEventArgs> handler) => {
                       // The add and remove lambdas attach and detach the handler on the real
                       // dialog, and the last lambda returns the event's current delegate.
                       target.OpenFeedbackDialogRequested += handler;
                   },
                   (ICadFeedbackDialog target, EventHandler<AsyncEventArgs> handler) => {
                       target.OpenFeedbackDialogRequested -= handler;
                   },
                   target => target.OpenFeedbackDialogRequested);
    }
}
