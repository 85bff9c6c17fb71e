/*
 * Creates LicenseSessionManager instances that share the injected logger, clock, license client,
 * fingerprint provider and key crypto. Each Create call returns a new manager with its own timer,
 * semaphore, session key and handle count, so managers don't see each other's sessions.
 */
using Eltador.License.Utils;
using Eltador.Time;

namespace Eltador.License
{
    public class LicenseSessionManagerFactory
    {
        private readonly ILogger _logger;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly LicenseClientWrapper _licenseClient;
        private readonly IFingerprintProvider _fingerprintProvider;
        private readonly IClientLicenseCrypto _clientLicenseCrypto;

        public LicenseSessionManagerFactory(ILogger logger, IDateTimeProvider dateTimeProvider, LicenseClientWrapper licenseClient, IFingerprintProvider fingerprintProvider, IClientLicenseCrypto clientLicenseCrypto)
        {
            _logger = logger;
            _dateTimeProvider = dateTimeProvider;
            _licenseClient = licenseClient;
            _fingerprintProvider = fingerprintProvider;
            _clientLicenseCrypto = clientLicenseCrypto;
        }

        public LicenseSessionManager Create()
        {
            return new LicenseSessionManager(_logger, _dateTimeProvider, _licenseClient, _fingerprintProvider, _clientLicenseCrypto);
        }
    }
}
