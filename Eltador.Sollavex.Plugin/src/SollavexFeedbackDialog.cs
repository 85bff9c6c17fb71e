/*
 * Lets callers request the feedback dialog by raising an async event that a subscriber handles.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;


namespace Eltador.Sollavex.Plugin
{
    public class SollavexFeedbackDialog : ICadFeedbackDialog
    {
        public event EventHandler<AsyncEventArgs> OpenFeedbackDialogRequested;

        public async Task RaiseOpenFeedbackDialogAsync()
        {
            await OpenFeedbackDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
