/*
 * Exposes the request to open the feedback dialog as an event; RequestOpenFeedbackDialogAsync
 * raises it through InvokeAsync with fresh AsyncEventArgs and awaits it.
 */
namespace Eltador.Archicad.Plugin
{
    public class ArchicadFeedbackDialog : ICadFeedbackDialog
    {
        #region ICadFeedbackDialog

        public event EventHandler<AsyncEventArgs>? OpenFeedbackDialogRequested;

        public async Task RequestOpenFeedbackDialogAsync()
        {
            await OpenFeedbackDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        #endregion
    }
}
