/*
 * Turns the upload management command into an async event and awaits the handlers attached to
 * OpenUploadManagementDialogRequested.
 */
using Eltador.Cad;
using System;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin;

public class SketchupUploadManagement : ICadUploadManagement
{
    public event EventHandler<AsyncEventArgs>? OpenUploadManagementDialogRequested;

    public async Task RequestOpenUploadManagementDialogAsync()
    {
        await OpenUploadManagementDialogRequested.InvokeAsync(this, new());
    }
}
