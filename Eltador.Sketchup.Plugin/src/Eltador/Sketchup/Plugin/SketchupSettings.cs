/*
 * Turns the settings command into an async event and awaits the handlers attached to
 * OpenGeneralSettingsDialogRequested.
 */
using Eltador.Cad;
using System;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin;

public class SketchupSettings : ICadSettings
{
    public event EventHandler<AsyncEventArgs>? OpenGeneralSettingsDialogRequested;
    public async Task RequestOpenGeneralSettingsDialogAsync()
    {
        await OpenGeneralSettingsDialogRequested.InvokeAsync(this, new());
    }
}
