/*
 * Exposes a dialog-open request as a remote event and nothing else. Configure registers the proxy
 * with a plain factory and binds OpenUploadManagementDialogRequested to its method id through
 * subscribe, unsubscribe and read accessors, supplying no argument serializers.
 */
using Eltador.Remote;
using System;

namespace Eltador.Cad.Remote
{
    public class RemoteCadUploadManagement : RemoteProxy<ICadUploadManagement>, ICadUploadManagement
    {
        public event EventHandler<AsyncEventArgs> OpenUploadManagementDialogRequested;

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            logic.DefineType<ICadUploadManagement, RemoteCadUploadManagement>()
                .Factory()
                .Event(MethodIds.Cad_UploadManagement_OpenUploadManagementDialogRequested,
                    (target, handler) => target.OpenUploadManagementDialogRequested += handler,
                    (target, handler) => target.OpenUploadManagementDialogRequested -= handler,
                    target => target.OpenUploadManagementDialogRequested
                )
                ;
        }
    }
}
