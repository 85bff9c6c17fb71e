/*
 * Turns a request to open the feedback dialog into the OpenFeedbackDialogRequested event, and
 * awaits the task that InvokeAsync returns for that event's handlers.
 */
using Eltador.Async;
using Eltador.Cad;

namespace Eltador.Archicad.Plugin.UserInterface;

public class ArchicadFeedbackDialog : ICadFeedbackDialog
{
    public event EventHandler<AsyncEventArgs>? OpenFeedbackDialogRequested;

    /// <inheritdoc />
    public async Task RequestOpenFeedbackDialogAsync()
    {
        await OpenFeedbackDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
