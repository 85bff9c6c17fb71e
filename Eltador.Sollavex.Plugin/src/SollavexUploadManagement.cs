/*
 * Relays a request to open the upload management dialog to subscribers of
 * OpenUploadManagementDialogRequested and awaits the raised event.
 */
using System;
using System.Threading.Tasks;

using Eltador.Cad;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexUploadManagement : ICadUploadManagement
    {
        public event EventHandler<AsyncEventArgs>? OpenUploadManagementDialogRequested;

        public async Task RaiseOpenUploadManagementDialogAsync()
            => await OpenUploadManagementDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
