/*
 * Holds the current license state and relays license-related UI requests as events.
 * ConfigureLicenseState replaces the state and notifies LicenseStateChanged, and the two request
 * methods raise their events so that a handler can open the store or the user area.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Represents an Eltador for Revit license.
    /// </summary>
    public class RevitLicense : ICadLicense
    {
        /// <inheritdoc />
        public LicenseState LicenseState { get; private set; } = new LicenseState();

        /// <inheritdoc />
        public event EventHandler<LicenseState> LicenseStateChanged;
        
        /// <inheritdoc />
        public void ConfigureLicenseState(LicenseState licenseState)
        {
            LicenseState = licenseState;

            // Raised after the property is assigned, so a handler that reads LicenseState sees the
            // new value. If there are no subscribers, nothing is raised.
            LicenseStateChanged?.Invoke(this, licenseState);
        }

        /// <inheritdoc />
        public event EventHandler<AsyncEventArgs> OpenEltadorStoreRequested;
        
        /// <inheritdoc />
        public event EventHandler<AsyncEventArgs> OpenUserAreaRequested;
        
        /// <inheritdoc />
        public async Task RequestOpenEltadorStoreAsync()
        {
            await OpenEltadorStoreRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        /// <inheritdoc />
        public async Task RequestOpenUserAreaAsync()
        {
            await OpenUserAreaRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
