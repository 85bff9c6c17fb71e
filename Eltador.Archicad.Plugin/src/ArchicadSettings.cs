/*
 * Exposes the request to open the general settings dialog as an event;
 * RequestOpenGeneralSettingsDialogAsync raises it through InvokeAsync and awaits it.
 */
namespace Eltador.Archicad.Plugin
{
    public class ArchicadSettings : ICadSettings
    {
        #region ICadSettings

        public event EventHandler<AsyncEventArgs>? OpenGeneralSettingsDialogRequested;

        public async Task RequestOpenGeneralSettingsDialogAsync()
        {
            await OpenGeneralSettingsDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        #endregion
    }
}
