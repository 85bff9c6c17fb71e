/*
 * Proxies the about-dialog service, which has no properties and one event: the empty Factory call
 * sends no data on creation. The Event registration relays OpenAboutDialogRequested through
 * subscribe and unsubscribe lambdas for the real object and a getter for the proxy's handler.
 */
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteCadAboutDialog : RemoteProxy<ICadAboutDialog>, ICadAboutDialog
    {
        public event EventHandler<AsyncEventArgs>? OpenAboutDialogRequested;

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            var type = logic.DefineType<ICadAboutDialog, RemoteCadAboutDialog>();

            type.Factory();

            type.Event(
                MethodIds.Cad_AboutDialog_OpenAboutDialogRequested,
                static (ICadAboutDialog target, EventHandler<AsyncEventArgs> handler) => target.OpenAboutDialogRequested += handler,
                static (ICadAboutDialog target, EventHandler<AsyncEventArgs> handler) => target.OpenAboutDialogRequested -= handler,
                static (RemoteCadAboutDialog target) => target.OpenAboutDialogRequested);
        }
    }
}
