/*
 * Exposes the request to open the About dialog as an event; RequestOpenAboutDialogAsync raises it
 * through InvokeAsync with fresh AsyncEventArgs and awaits the result.
 */
namespace Eltador.Archicad.Plugin
{
    public class ArchicadAboutDialog : ICadAboutDialog
    {
        #region ICadAboutDialog

        public event EventHandler<AsyncEventArgs>? OpenAboutDialogRequested;

        public async Task RequestOpenAboutDialogAsync()
        {
            await OpenAboutDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        #endregion
    }
}
