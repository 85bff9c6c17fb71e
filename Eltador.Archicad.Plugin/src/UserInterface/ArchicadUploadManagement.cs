/*
 * Raises OpenUploadManagementDialogRequested when the upload management dialog is requested and
 * awaits the task that InvokeAsync returns for the event's handlers.
 */
using Eltador.Async;
using Eltador.Cad;

namespace Eltador.Archicad.Plugin.UserInterface;

/// <inheritdoc />
public class ArchicadUploadManagement : ICadUploadManagement
{
    public event EventHandler<AsyncEventArgs>? OpenUploadManagementDialogRequested;

    /// <inheritdoc />
    public async Task RequestOpenUploadManagementDialogAsync()
    {
        await OpenUploadManagementDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
