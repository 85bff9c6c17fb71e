/*
 * Holds the current license state, announces each replacement of it, and raises requests to open
 * the Eltador store or the user area.
 */
namespace Eltador.Archicad.Plugin
{
    public class ArchicadLicense : ICadLicense
    {
        #region Construction

        public ArchicadLicense()
        {
        }

        #endregion

        #region ICadLicense

        /// <summary>
        /// Starts as a default LicenseState until ConfigureLicenseState is called.
        /// </summary>
        public LicenseState LicenseState { get; private set; } = new LicenseState();

        public event EventHandler<LicenseState>? LicenseStateChanged;

        public void ConfigureLicenseState(LicenseState licenseState)
        {
            this.LicenseState = licenseState;
            // Raised after the assignment, so handlers reading LicenseState already see the new
            // value.
            LicenseStateChanged?.Invoke(this, licenseState);
        }

        public event EventHandler<AsyncEventArgs>? OpenEltadorStoreRequested;
        public event EventHandler<AsyncEventArgs>? OpenUserAreaRequested;

        public async Task RequestOpenEltadorStoreAsync()
        {
            await OpenEltadorStoreRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        public async Task RequestOpenUserAreaAsync()
        {
            await OpenUserAreaRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        #endregion
    }
}
