using System;
using System.Threading;
using Eltador.Account.Authentication;
using Eltador.License.Dto;

namespace Eltador.License
{
    public sealed partial class EltadorLicense
    {
        public EltadorLicense(
            ILogger logger,
            LicenseKeyStorageWrapper licenseKeyStorageWrapper,
            LicenseDialogManager licenseDialogManager,
            LicenseClientWrapper licenseClientWrapper,
            LicenseInformationProvider licenseInformationProvider,
            CryptoLicenseKeyConverter cryptoLicenseKeyConverter,
            LicenseSessionManagerFactory licenseSessionManagerFactory,
            IAuthenticationManager authenticationManager)
        {
            _logger = logger;
            _licenseKeyStorageWrapper = licenseKeyStorageWrapper;
            _licenseDialogManager = licenseDialogManager;
            _licenseClientWrapper = licenseClientWrapper;
            _licenseInformationProvider = licenseInformationProvider;
            _cryptoLicenseKeyConverter = cryptoLicenseKeyConverter;
            _licenseSessionManagerFactory = licenseSessionManagerFactory;
            _semaphore = new SemaphoreSlim(1, 1);

            // Until the stored keys are read, the licence is the default one, which allows no feature.
            SelectedLicense = LicenseInfo.Default();
            AllLicenses = new[] { SelectedLicense };

            // Signing in or out changes the account's licence keys.
            authenticationManager.AuthenticationStatusChanged += async status =>
            {
                try
                {
                    await UpdateAuthenticationAsync(status);
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                }
            };

            _initializeTask = InitializeLicenseKeyAsync();
        }

        /// <summary>
        /// A heartbeat's status becomes the selected licence's status.
        /// </summary>
        private async void SessionManager_OnHeartbeat(object sender, LicenseStatus licenseStatus)
        {
            try
            {
                await UpdateSelectedLicenseStatusAsync(SelectedLicense, licenseStatus);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }

        /// <summary>
        /// The manager ended its session when its last session handle ended: it is let go (the next critical code
        /// starts a new one) and its final status becomes the selected licence's status.
        /// </summary>
        private async void SessionManager_OnDispose(object sender, LicenseStatus licenseStatus)
        {
            var sessionManager = (LicenseSessionManager)sender;
            sessionManager.OnHeartbeat -= SessionManager_OnHeartbeat;
            sessionManager.OnDispose -= SessionManager_OnDispose;
            if (ReferenceEquals(_sessionManager, sessionManager))
            {
                _sessionManager = null;
            }

            try
            {
                await UpdateSelectedLicenseStatusAsync(SelectedLicense, licenseStatus);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
        }
    }
}
