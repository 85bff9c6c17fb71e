/*
 * Resolves license details for a key, and reads or clears a stored grace-period token. A null or
 * empty key is passed straight to the license client wrapper as the trial key. Any other key is
 * first parsed and validated locally against the machine fingerprint. Keys that yield no data, and
 * offline keys, are answered without the client; online keys take their status and data from the
 * client and keep the locally parsed license id. Grace-period tokens go through the same
 * fingerprint validation and are accepted only when it reports no error.
 */
using System.Threading.Tasks;
using Eltador.License.Dto;
using Eltador.License.Utils;

namespace Eltador.License
{
    public class LicenseInformationProvider
    {
        /// <summary>
        /// Sent to the client wrapper whenever the caller supplies no key.
        /// </summary>
        private static readonly string TrialLicenseKey = string.Empty;
        private readonly LicenseClientWrapper _licenseClientWrapper;

        private readonly IFingerprintProvider _fingerprintProvider;
        private readonly IClientLicenseCrypto _clientLicenseCrypto;
        private readonly IGracePeriodTokenStorage _gracePeriodTokenStorage;

        public LicenseInformationProvider(LicenseClientWrapper licenseClientWrapper,
                                          IFingerprintProvider fingerprintProvider,
                                          IClientLicenseCrypto clientLicenseCrypto,
                                          IGracePeriodTokenStorage gracePeriodTokenStorage)
        {
            _licenseClientWrapper = licenseClientWrapper;

            _fingerprintProvider = fingerprintProvider;
            _clientLicenseCrypto = clientLicenseCrypto;
            _gracePeriodTokenStorage = gracePeriodTokenStorage;
        }

        public async Task<LicenseInfo> GetLicenseAsync(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey))
                return await _licenseClientWrapper.GetLicenseAsync(TrialLicenseKey);

            byte[] fingerprint = _fingerprintProvider.GetFingerprint();
            // The status is kept even when parsing fails, because it is the only outcome reported
            // when no key data comes back.
            var status = _clientLicenseCrypto.ParseAndValidateLicenseKey(licenseKey, fingerprint, out ILicenseKeyData licenseKeyData);

            // A key that cannot be parsed returns an empty id, the status mapped from the parse
            // error and undefined license data, and makes no client call.
            if (licenseKeyData == null)
                return new LicenseInfo
                {
                    LicenseId = string.Empty,
                    LicenseStatus = LicenseInformationHelper.GetLicenseStatus(status),
                    LicenseData = LicenseInformationHelper.GetUndefinedLicenseData()
                };

            var result = new LicenseInfo
            {
                LicenseId = licenseKeyData.LicenseId
            };

            if (licenseKeyData.Type == LicenseKeyType.OfflineKey)
            {
                // For offline keys the local validation status is final.
                result.LicenseStatus = LicenseInformationHelper.GetLicenseStatus(status);
                result.LicenseData = LicenseInformationHelper.GetOfflineLicenseData(licenseKeyData as OfflineKeyData);

                return result;
            }

            // For online keys the local status is dropped: status and data both come from this
            // client call, while the id stays the locally parsed one.
            var client = await _licenseClientWrapper.GetLicenseAsync(licenseKey);

            result.LicenseStatus = client.LicenseStatus;
            result.LicenseData = client.LicenseData;

            return result;
        }

        /// <summary>
        /// Returns true only when a stored token exists and validates against the current
        /// fingerprint with no error; in every other case the out value is null.
        /// </summary>
        public bool TryGetGracePeriodKeyData(out GracePeriodKeyData gracePeriodKeyData)
        {
            gracePeriodKeyData = null;
            string storedToken = _gracePeriodTokenStorage.GetToken();

            if (string.IsNullOrEmpty(storedToken))
                return false;

            var fingerprint = _fingerprintProvider.GetFingerprint();

            var status = _clientLicenseCrypto.ParseAndValidateLicenseKey(storedToken, fingerprint, 
                                                                         out GracePeriodKeyData tempGracePeriodKeyData);

            if (status != LicenseError.NoError || tempGracePeriodKeyData == null)
                return false;

            gracePeriodKeyData = tempGracePeriodKeyData;

            return true;
        }

        /// <summary>
        /// Removes the token without validating it first.
        /// </summary>
        public void RemoveGracePeriodKeyData()
        {
            _gracePeriodTokenStorage.RemoveToken();
        }
    }
}
