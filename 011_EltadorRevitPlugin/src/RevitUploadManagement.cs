/*
 * Turns a request to open the upload management dialog into an awaited async event, so the
 * subscribed handlers do the actual opening.
 */
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin
{
    public class RevitUploadManagement : ICadUploadManagement
    {
        public event System.EventHandler<AsyncEventArgs> OpenUploadManagementDialogRequested;

        public async Task RequestOpenUploadManagementDialogAsync()
        {
            await OpenUploadManagementDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
