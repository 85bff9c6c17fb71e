/*
 * Signals a request to open the about dialog by raising OpenAboutDialogRequested through
 * InvokeAsync and awaiting the returned task.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Sketchup.Plugin
{
    public class SketchupAboutDialog : ICadAboutDialog
    {
        public event EventHandler<AsyncEventArgs> OpenAboutDialogRequested;

        public async Task RequestOpenAboutDialogAsync()
        {
            await OpenAboutDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
