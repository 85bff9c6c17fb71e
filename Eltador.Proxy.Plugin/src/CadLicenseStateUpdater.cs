/*
 * Keeps the CAD host's license display in step with Eltador's license and login: the constructor
 * pushes an initial state, then recomputes the whole LicenseState whenever the selected license or
 * the authentication status changes.
 */
using Eltador.Account.Authentication;
using Eltador.Cad;
using Eltador.License;

namespace Eltador.Proxy.Plugin
{
    public class CadLicenseStateUpdater
    {
        private readonly IEltadorLicense _eltadorLicense;
        private readonly ICadLicense _cadLicense;
        private readonly IAuthenticationManager _authenticationManager;


        public CadLicenseStateUpdater(
            IEltadorLicense eltadorLicense,
            ICadLicense cadLicense,
            IAuthenticationManager authenticationManager)
        {
            _eltadorLicense = eltadorLicense;
            _cadLicense = cadLicense;
            _authenticationManager = authenticationManager;

            _eltadorLicense.SelectedLicenseChanged += (sender, args) => Update();
            _authenticationManager.AuthenticationStatusChanged += _ => Update();
            Update();
        }

        /// <summary>
        /// Builds a full new state on each call instead of patching fields, so every push carries
        /// all four flags; only AUTHENTICATED counts as logged in, and any other status reports
        /// logged out.
        /// </summary>
        private void Update()
        {
            var licenseState = new LicenseState
            {
                ShowStore = _eltadorLicense.CanBeUpgraded(),
                IsFeatureScreenshotAvailable = _eltadorLicense.IsScreenshotAvailable(),
                IsFeatureStartEltadorAvailable = _eltadorLicense.IsStartEltadorAvailable(),
                IsUserLoggedIn = _authenticationManager.AuthenticationStatus == AuthenticationStatus.AUTHENTICATED
            };
            _cadLicense.ConfigureLicenseState(licenseState);
        }
    }

}
