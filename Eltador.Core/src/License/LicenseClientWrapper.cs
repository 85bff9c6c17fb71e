/*
 * Wraps the license client so every server call yields a result value instead of an exception.
 * Each method builds a request from the key or session key, the machine fingerprint and the client
 * metadata, awaits the client, and maps the response. Any exception is logged and replaced by a
 * status carrying UnexpectedError. The license-data and session calls also store a returned grace
 * period token and resync LicenseDateTimeProvider to the server clock; activation, deactivation
 * and key conversion do not.
 */
using System;
using System.Threading.Tasks;
using Eltador.License.Client;
using Eltador.License.Dto;

namespace Eltador.License
{
    public class LicenseClientWrapper
    {
        private readonly ILogger _logger;

        private readonly ILicenseClient _licenseClient;

        private readonly IFingerprintProvider _fingerprintProvider;

        private readonly LicenseClientMetadata _clientMetadata;

        private readonly LicenseDateTimeProvider _licenseDateTimeProvider;

        private readonly IGracePeriodTokenStorage _gracePeriodTokenStorage;

        public LicenseClientWrapper(
            ILogger logger,
            ILicenseClient licenseClient,
            IFingerprintProvider fingerprintProvider,
            ILicenseMetadataProvider licenseMetadataProvider,
            LicenseDateTimeProvider licenseDateTimeProvider,
            IGracePeriodTokenStorage gracePeriodTokenStorage)
        {
            _logger = logger;
            _licenseClient = licenseClient;
            _fingerprintProvider = fingerprintProvider;
            _licenseDateTimeProvider = licenseDateTimeProvider;
            _gracePeriodTokenStorage = gracePeriodTokenStorage;
            // Metadata is fetched once here and reused by every request, so changes made after
            // construction are not seen.
            _clientMetadata = licenseMetadataProvider.GetMetadata();
        }

        public async Task<LicenseInfo> GetLicenseAsync(string licenseKey)
        {
            try
            {
                // The fingerprint is recomputed for each request, which queries WMI and the
                // registry every time.
                var request = new GetLicenseDataRequest
                {
                    LicenseKey = licenseKey,
                    Fingerprint = _fingerprintProvider.GetFingerprint(),
                    Metadata = _clientMetadata
                };
                var response = await _licenseClient.GetLicenseDataAsync(request).ConfigureAwait(false);
                // The token is saved before the time sync; if SetCurrentTime throws, for example
                // for a non-UTC server time, the token stays saved but the method still returns
                // the UnexpectedError fallback.
                SetCurrentGracePeriodToken(response.GracePeriodToken);
                SetCurrentTime(response.ServerUtcNow);
                // Only LicenseId, LicenseStatus and LicenseData are filled, while LicenseKey and
                // LicenseKeyStorageLocation keep their defaults. Missing LicenseData is replaced
                // by the undefined placeholder so callers can read it without a null check.
                return new LicenseInfo
                {
                    LicenseId = response.LicenseId,
                    LicenseStatus = response.LicenseStatus,
                    LicenseData = response.LicenseData ?? LicenseInformationHelper.GetUndefinedLicenseData()
                };
            }
            catch(Exception ex)
            {
                _logger.LogException(ex);
            }
            // Reached only after an exception; the status is UnexpectedError and LicenseId stays
            // null.
            return new LicenseInfo
            {
                LicenseStatus = LicenseInformationHelper.GetLicenseStatus(LicenseError.UnexpectedError),
                LicenseData = LicenseInformationHelper.GetUndefinedLicenseData()
            };
        }

        public async Task<LicenseSessionInformation> StartSessionAsync(string licenseKey)
        {
            try
            {
                var request = new StartSessionRequest
                {
                    LicenseKey = licenseKey,
                    Fingerprint = _fingerprintProvider.GetFingerprint(),
                    Metadata = _clientMetadata
                };
                var response = await _licenseClient.StartSessionAsync(request).ConfigureAwait(false);
                SetCurrentGracePeriodToken(response.GracePeriodToken);
                SetCurrentTime(response.ServerUtcNow);
                return new LicenseSessionInformation
                {
                    LicenseStatus = response.LicenseStatus,
                    SessionKey = response.SessionKey,
                    SessionValidUntil = response.ServerUtcValidUntil
                };
            }
            catch(Exception ex)
            {
                _logger.LogException(ex);
            }
            // On failure no SessionKey or SessionValidUntil is set, so only the status tells the
            // caller that the session did not start.
            return new LicenseSessionInformation
            {
                LicenseStatus = LicenseInformationHelper.GetLicenseStatus(LicenseError.UnexpectedError)
            };
        }

        public async Task<LicenseSessionInformation> ContinueSessionAsync(string sessionKey)
        {
            try
            {
                // Only the session key is sent; fingerprint and metadata are not.
                var request = new ContinueSessionRequest
                {
                    SessionKey = sessionKey,
                };
                var response = await _licenseClient.ContinueSessionAsync(request).ConfigureAwait(false);
                SetCurrentGracePeriodToken(response.GracePeriodToken);
                SetCurrentTime(response.ServerUtcNow);
                // The returned SessionKey and SessionValidUntil come from the response, not from
                // the key passed in.
                return new LicenseSessionInformation
                {
                    LicenseStatus = response.LicenseStatus,
                    SessionKey = response.SessionKey,
                    SessionValidUntil = response.ServerUtcValidUntil
                };
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
            return new LicenseSessionInformation
            {
                LicenseStatus = LicenseInformationHelper.GetLicenseStatus(LicenseError.UnexpectedError)
            };
        }

        public async Task<LicenseStatus> EndSessionAsync(string sessionKey)
        {
            try
            {
                var request = new EndSessionRequest
                {
                    SessionKey = sessionKey,
                };
                var response = await _licenseClient.EndSessionAsync(request).ConfigureAwait(false);
                SetCurrentGracePeriodToken(response.GracePeriodToken);
                SetCurrentTime(response.ServerUtcNow);
                // Ending a session still updates the grace token and the server time before
                // returning the status.
                return response.LicenseStatus;
            }
            catch(Exception ex)
            {
                _logger.LogException(ex);
            }
            return LicenseInformationHelper.GetLicenseStatus(LicenseError.UnexpectedError);
        }

        public async Task<LicenseStatus> ActivateFixedLicenseAsync(string licenseKey)
        {
            try
            {
                var request = new ActivateFixedLicenseRequest
                {
                    LicenseKey = licenseKey,
                    Fingerprint = _fingerprintProvider.GetFingerprint(),
                    MachineName = _clientMetadata?.MachineName
                };
                var response = await _licenseClient.ActivateFixedLicenseAsync(request).ConfigureAwait(false);
                // Activation results leave the stored grace token and the time provider untouched.
                return response.LicenseStatus;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
            return LicenseInformationHelper.GetLicenseStatus(LicenseError.UnexpectedError);
        }

        public async Task<LicenseStatus> DeactivateFixedLicenseAsync(string licenseKey)
        {
            try
            {
                var request = new DeactivateFixedLicenseRequest
                {
                    LicenseKey = licenseKey,
                    Fingerprint = _fingerprintProvider.GetFingerprint()
                };
                // Deactivation sends a freshly computed fingerprint, so a changed host name or
                // GUID since activation produces a different value.
                var response = await _licenseClient.DeactivateFixedLicenseAsync(request).ConfigureAwait(false);
                return response.LicenseStatus;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
            return LicenseInformationHelper.GetLicenseStatus(LicenseError.UnexpectedError);
        }
        
        public async Task<(LicenseError licenseStatus, string licenseKey)> ConvertCryptoLicenseKeyAsync(string cryptoLicenseKey)
        {
            try
            {
                var request = new ConvertCryptoLicenseKeyRequest
                {
                    LicenseKey = cryptoLicenseKey,
                };
                var response = await _licenseClient.ConvertCryptoLicenseKeyAsync(request).ConfigureAwait(false);
                // Returns the server's error code with the converted key; on exception the pair is
                // UnexpectedError with a null key.
                return (response.LicenseError, response.LicenseKey);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
            return (LicenseError.UnexpectedError, null);
        }

        private void SetCurrentTime(DateTime serverUtcNow)
        {
            // DateTime.MinValue, the default of an unset DateTime, is skipped so a zero server
            // time does not reset the clock to MinValue.
            if (serverUtcNow > DateTime.MinValue)
            {
                _licenseDateTimeProvider.SetCurrentTime(serverUtcNow);
            }
        }

        private void SetCurrentGracePeriodToken(string gracePeriodToken)
        {
            // Null or empty tokens are ignored, so a response without a token keeps the previously
            // stored one instead of clearing it.
            if (!string.IsNullOrEmpty(gracePeriodToken))
            {
                _gracePeriodTokenStorage.SaveToken(gracePeriodToken);
            }
        }
    }
}
