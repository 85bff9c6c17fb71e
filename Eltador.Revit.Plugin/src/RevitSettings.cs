/*
 * Raises OpenGeneralSettingsDialogRequested through InvokeAsync when the general settings dialog
 * is requested, and completes with that task.
 */
using Eltador.Cad;

namespace Eltador.Revit.Plugin
{
    public class RevitSettings : ICadSettings
    {
        public event EventHandler<AsyncEventArgs> OpenGeneralSettingsDialogRequested;

        public async Task RequestOpenGeneralSettingsDialogAsync()
        {
            await OpenGeneralSettingsDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
