/*
 * Relays a request to open the general settings dialog by raising
 * OpenGeneralSettingsDialogRequested through InvokeAsync and awaiting it; the dialog is opened by
 * a handler.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Represents the Revit user settings.
    /// </summary>
    public class RevitSettings : ICadSettings
    {
        /// <inheritdoc />
        public event EventHandler<AsyncEventArgs> OpenGeneralSettingsDialogRequested;

        /// <inheritdoc />
        public async Task RequestOpenGeneralSettingsDialogAsync()
        {
            await OpenGeneralSettingsDialogRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
