/*
 * Remote proxy for ICadSettings with no methods and one event, which Configure registers under its
 * id with delegates that attach, detach and read the handler on the real target.
 */
using System;
using Eltador.Cad;
using Eltador.Remote;

namespace Eltador.Cad.Remote
{
    public class RemoteCadSettings : RemoteProxy<ICadSettings>, ICadSettings
    {
        public event EventHandler<AsyncEventArgs> OpenGeneralSettingsDialogRequested;

        public static void Configure(IRemoteLogicConfigurator logic)
        {
            logic.DefineType<ICadSettings, RemoteCadSettings>()
                .Factory()
                .Event(MethodIds.Cad_Settings_OpenGeneralSettingsDialogRequested, (target, handler) => target.OpenGeneralSettingsDialogRequested += handler, (target, handler) => target.OpenGeneralSettingsDialogRequested -= handler, target => target.OpenGeneralSettingsDialogRequested);
        }
    }
}
