/*
 * Turns an about-dialog request into an async event whose subscribers RaiseOpenAboutDialogAsync
 * awaits through InvokeAsync.
 */
using Eltador.Cad;
using System;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexAboutDialog : ICadAboutDialog
    {
        public event EventHandler<AsyncEventArgs> OpenAboutDialogRequested;

        public async Task RaiseOpenAboutDialogAsync()
        {
            await OpenAboutDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
