/*
 * Holds the licence state last reported to the plugin and notifies subscribers when it changes. It
 * also raises async events asking for the store or user area to be opened.
 */
using System;
using System.Threading.Tasks;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Cad;


namespace Eltador.Sollavex.Plugin
{
    public class SollavexLicense : ICadLicense
    {
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ILogger _logger;
        /// <summary>
        /// Starts as a new default LicenseState until ConfigureLicenseState replaces it.
        /// </summary>
        public LicenseState CurrentLicenseState { get; internal set; } = new LicenseState();

        public event EventHandler<LicenseState> LicenseStateChanged;

        public SollavexLicense(ICadDispatcher cadDispatcher, ILogger logger)
        {
            _cadDispatcher = cadDispatcher;
            _logger = logger;
        }

        /// <summary>
        /// The renderer side reports the licence state here; the start command follows it through LicenseStateChanged.
        /// </summary>
        public void ConfigureLicenseState(LicenseState licenseState)
        {
            CurrentLicenseState = licenseState;
            // Raised synchronously after the property is set, so handlers see the new state;
            // having no subscribers is allowed.
            LicenseStateChanged?.Invoke(this, licenseState);
        }

        public event EventHandler<AsyncEventArgs> OpenEltadorStoreRequested;
        public event EventHandler<AsyncEventArgs> OpenUserAreaRequested;


        public async Task RaiseOpenEltadorStoreAsync()
        {
            await OpenEltadorStoreRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        public async Task RaiseOpenUserAreaAsync()
        {
            await OpenUserAreaRequested.InvokeAsync(this, new AsyncEventArgs());
        }
    }
}
