/*
 * Exposes the request to open the upload management dialog as an event;
 * RequestOpenUploadManagementDialogAsync raises it through InvokeAsync and awaits it.
 */
namespace Eltador.Archicad.Plugin
{
    public class ArchicadUploadManagement : ICadUploadManagement
    {
        #region ICadUploadManagement

        public event EventHandler<AsyncEventArgs>? OpenUploadManagementDialogRequested;

        public async Task RequestOpenUploadManagementDialogAsync()
        {
            await OpenUploadManagementDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        #endregion
    }
}
