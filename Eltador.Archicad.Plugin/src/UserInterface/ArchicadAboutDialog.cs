using Eltador.Cad;

namespace Eltador.Archicad.Plugin.UserInterface;

public class ArchicadAboutDialog : ICadAboutDialog
{
    public event EventHandler<AsyncEventArgs>? OpenAboutDialogRequested;

    /// <summary>
    /// Completes only after every async handler has finished. The handlers are expected to do their
    /// dialog work on the host UI thread.
    /// </summary>
    public async Task RequestOpenAboutDialogAsync()
    {
        // Showig a dialog with this plugins controls has to happen on the Archicad UI thread.
        // So we delegate an event back to Archicad, which executes a client handler
        // passed by invoking RequestOpenAboutDialogAsync synchronously on the UI thread of Archicad.

        await OpenAboutDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
