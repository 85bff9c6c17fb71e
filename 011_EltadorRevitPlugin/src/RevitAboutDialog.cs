/*
 * Turns a request to open the about dialog into an awaited asynchronous event, so the caller
 * resumes only after the subscribers' handlers have run.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin
{
    /// <inheritdoc />
    public class RevitAboutDialog : ICadAboutDialog
    {
        /// <inheritdoc cref="ICadAboutDialog.OpenAboutDialogRequested"/>
        public event EventHandler<AsyncEventArgs> OpenAboutDialogRequested;

        /// <inheritdoc />
        public async Task RequestOpenAboutDialogAsync()
        {
            await OpenAboutDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
