namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;

  /// <summary>
  /// The licence side of the host: it only forwards the user-area and store requests; the licence
  /// itself is checked by the renderer side.
  /// </summary>
  public class RhinoLicense : ICadLicense
  {
    public event EventHandler<AsyncEventArgs> OpenEltadorStoreRequested;

    public event EventHandler<AsyncEventArgs> OpenUserAreaRequested;

    /// <summary>
    /// The licence state the renderer side last reported; null until it has.
    /// </summary>
    public LicenseState LicenseState { get; private set; }

    public void ConfigureLicenseState(LicenseState licenseState)
    {
      LicenseState = licenseState;
    }

    public async Task RequestOpenUserAreaDialogAsync()
    {
      await OpenUserAreaRequested.InvokeAsync(this, new AsyncEventArgs());
    }
  }
}
