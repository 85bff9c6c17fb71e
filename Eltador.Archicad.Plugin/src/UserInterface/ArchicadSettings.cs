/*
 * Raises OpenGeneralSettingsDialogRequested when the settings dialog is requested and awaits the
 * task that InvokeAsync returns for the event's handlers.
 */
using Eltador.Async;
using Eltador.Cad;

namespace Eltador.Archicad.Plugin.UserInterface;

public class ArchicadSettings : ICadSettings
{
    public event EventHandler<AsyncEventArgs>? OpenGeneralSettingsDialogRequested;

    /// <inheritdoc />
    public async Task RequestOpenGeneralSettingsDialogAsync()
    {
        await OpenGeneralSettingsDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }
}
