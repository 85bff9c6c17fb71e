/*
 * Relays a request to open the feedback dialog by raising OpenFeedbackDialogRequested through
 * InvokeAsync and awaiting it; whoever handles the event opens the dialog.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Represents the Revit feedback dialog.
    /// </summary>
    public class RevitFeedbackDialog : ICadFeedbackDialog
    {
        /// <inheritdoc />
        public event EventHandler<AsyncEventArgs> OpenFeedbackDialogRequested;

        /// <inheritdoc />
        public async Task RequestOpenFeedbackDialogAsync()
        {
            await OpenFeedbackDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
