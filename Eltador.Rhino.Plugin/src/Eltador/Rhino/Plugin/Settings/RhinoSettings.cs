namespace Eltador.Rhino.Plugin.Settings
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;

  /// <summary>
  /// Opens the general settings dialog by raising the request for the renderer side to handle.
  /// </summary>
  public class RhinoSettings : ICadSettings
  {
    public event EventHandler<AsyncEventArgs> OpenGeneralSettingsDialogRequested;

    public async Task RequestOpenSettingsDialogAsync()
    {
      await OpenGeneralSettingsDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }
  }
}
