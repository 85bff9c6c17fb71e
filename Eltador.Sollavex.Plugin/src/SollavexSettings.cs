/*
 * Relays a request to open the general settings dialog to subscribers of
 * OpenGeneralSettingsDialogRequested and awaits the raised event.
 */
using System;
using System.Threading.Tasks;

using Eltador.Cad;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexSettings : ICadSettings
    {
        public event EventHandler<AsyncEventArgs>? OpenGeneralSettingsDialogRequested;

        public async Task RaiseOpenGeneralSettingsAsync()
        {
            await OpenGeneralSettingsDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
