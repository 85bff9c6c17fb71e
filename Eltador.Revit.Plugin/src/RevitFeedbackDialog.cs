/*
 * Raises OpenFeedbackDialogRequested through InvokeAsync when the feedback dialog is requested,
 * and completes when that task completes.
 */
using Eltador.Cad;

namespace Eltador.Revit.Plugin
{
    public class RevitFeedbackDialog : ICadFeedbackDialog
    {
        public event EventHandler<AsyncEventArgs> OpenFeedbackDialogRequested;

        public async Task RequestOpenFeedbackDialogAsync()
        {
            await OpenFeedbackDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
