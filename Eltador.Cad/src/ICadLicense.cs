namespace Eltador.Cad;

/// <summary>
/// License related commands of the CAD host.
/// </summary>
public interface ICadLicense
{
    /// <summary>
    /// Raised when a CAD command asks Eltador to open the store.
    /// </summary>
    event EventHandler<AsyncEventArgs>? OpenEltadorStoreRequested;

    /// <summary>
    /// Raised when a CAD command asks Eltador to open the user area of the account.
    /// </summary>
    event EventHandler<AsyncEventArgs>? OpenUserAreaRequested;

    /// <summary>
    /// Tells the CAD host the current licence state.
    /// </summary>
    void ConfigureLicenseState(LicenseState licenseState);
}
