using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.License.Dto;

namespace Eltador.License
{
    public class LicenseKeyStorageWrapper
    {
        private static readonly string DefaultLicenseKey = string.Empty;

        private readonly ILogger _logger;
        private readonly ILicenseKeyStorage _licenseKeyStorage;
        private readonly ICryptoLicenseWrapper _cryptoLicenseWrapper;
        private readonly CryptoLicenseKeyConverter _cryptoLicenseKeyConverter;

        public LicenseKeyStorageWrapper(ILogger logger,
                                        ILicenseKeyStorage licenseKeyStorage,
                                        ICryptoLicenseWrapper cryptoLicenseWrapper,
                                        CryptoLicenseKeyConverter cryptoLicenseKeyConverter)
        {
            _logger = logger;
            _licenseKeyStorage = licenseKeyStorage;
            _cryptoLicenseWrapper = cryptoLicenseWrapper;
            _cryptoLicenseKeyConverter = cryptoLicenseKeyConverter;
        }
        /// <summary>
        /// Retrieves the first license key from the stored keys.
        /// </summary>
        /// <returns>
        /// A tuple containing:
        /// - The license key (as a string, or an empty string if no key exists).
        /// - The storage location where the key is stored (as a <see cref="LicenseKeyStorageLocation"/>).
        /// - A boolean value indicating whether the key needs activation.
        /// </returns>
        public async Task<(string licenseKey, LicenseKeyStorageLocation storageLocation, bool needsActivation)> GetLicenseKeyAsync()
        {
            var (licenseKeys, storageLocation, needsActivation) = await GetActiveLicenseKeysAsync();
            // First() is safe here because the active-key lookup always returns at least one
            // entry, the empty default key when nothing is stored.
            return (licenseKeys.First(), storageLocation, needsActivation);
        }

        /// <summary>
        /// Updates the stored license key for the user.
        /// </summary>
        /// <param name="licenseKey">The new license key to save. If null or empty, the default license key is saved instead.</param>
        public void UpdateLicenseKey(string licenseKey)
        {
            // Null and empty both store the empty default key, so the user entry is cleared rather
            // than left holding an old key.
            if (string.IsNullOrEmpty(licenseKey))
            {
                // Save the default license key if the provided key is null or empty
                _licenseKeyStorage.SaveUserLicense(DefaultLicenseKey);
                return;
            }

            _licenseKeyStorage.SaveUserLicense(licenseKey);
        }

        /// <summary>
        /// Retrieves all license keys from the storage, including the user-specific key,
        /// machine-default key, and keys associated with user accounts.
        /// </summary>
        /// <returns>
        /// A collection of tuples, where each tuple contains:
        /// - The license key (as a string).
        /// - The storage location where the key is stored (as a <see cref="LicenseKeyStorageLocation"/>).
        /// </returns>
        public async Task<IReadOnlyList<(string LicenseKey, LicenseKeyStorageLocation LicenseKeyStorageLocation)>> GetAllLicenseKeysAsync()
        {
            // Order matters: user key, then machine key, then account keys. Duplicates across
            // locations are kept here.
            var licenseKeys = new List<(string, LicenseKeyStorageLocation)>();

            var userLicenseKey = _licenseKeyStorage.GetUserLicense();
            if (!string.IsNullOrEmpty(userLicenseKey))
                licenseKeys.Add((userLicenseKey, LicenseKeyStorageLocation.LocalCurrentUser));

            var machineDefaultLicense = _licenseKeyStorage.GetMachineDefaultLicense();
            if (!string.IsNullOrEmpty(machineDefaultLicense))
                licenseKeys.Add((machineDefaultLicense, LicenseKeyStorageLocation.LocalMachine));

            var userAccountLicenses = await _licenseKeyStorage.GetUserAccountLicensesAsync();
            if (userAccountLicenses != null)
            {
                var accountLicenses = userAccountLicenses.Select(l => (l, LicenseKeyStorageLocation.Account));
                licenseKeys.AddRange(accountLicenses);
            }

            // With nothing stored, one empty entry with location None is returned so callers never
            // receive an empty list.
            if (!licenseKeys.Any())
                licenseKeys.Add((string.Empty, LicenseKeyStorageLocation.None));

            // Conversion throws InvalidOperationException if any key fails, so one bad stored key
            // fails the whole call.
            return await ConvertKeysAsync(licenseKeys);
        }

        /// <summary>
        /// Retrieves the active license keys, their storage location, and activation status.
        /// </summary>
        /// <returns>
        /// A tuple containing:
        /// - A collection of active license keys.
        /// - The storage location where the keys are stored (as a <see cref="LicenseKeyStorageLocation"/>).
        /// - A boolean value indicating whether the keys need activation.
        /// </returns>
        public async Task<(IReadOnlyList<string> licenseKeys, LicenseKeyStorageLocation storageLocation, bool needsActivation)> GetActiveLicenseKeysAsync()
        {
            var (allKeys, location) = await GetLicenseKeyFromStorageAsync();
            // Only a key taken from the machine-wide entry is flagged as needing activation.
            var needsActivation = location == LicenseKeyStorageLocation.LocalMachine;

            // Initialize storage if no keys exist
            if (!allKeys.Any())
                return await InitializeLocalLicenseKeyStorageAsync();

            // Keys are converted in parallel; a converted user key is written back, while other
            // locations are never rewritten.
            var licenseKeys = await Task.WhenAll(allKeys.Select(async key => await ConvertAndSaveCryptoLicenseKeyAsync(key, location)));

            // This should not occur, because the keys stored in the recent locations are already converted and checked.
            if (licenseKeys.Any(string.IsNullOrEmpty))
                return GetDefaultKeyResponse();

            return (licenseKeys, location, needsActivation);
        }


        public async Task<(string licenseKey, LicenseKeyStorageLocation storageLocation)[]> GetExtendedLicenseListAsync(IReadOnlyList<LicenseInfo> allLicenses)
        {
            var extendedLicenseList = new List<(string, LicenseKeyStorageLocation)>();

            // Unlike the active-key path, this conversion throws on any failure instead of falling
            // back to the default key.
            var initialLicenses = await ConvertKeysAsync(allLicenses.Select(x => (x.LicenseKey, x.LicenseKeyStorageLocation)));
            extendedLicenseList.AddRange(initialLicenses);

            // fill order: LicenseKeyStorageLocation.LocalMachine
            if (initialLicenses.Any(x => x.storageLocation == LicenseKeyStorageLocation.LocalMachine))
                await AddUserAccountLicensesToAsync(extendedLicenseList);

            // fill order: LicenseKeyStorageLocation.LocalCurrentUser
            if (initialLicenses.Any(x => x.storageLocation == LicenseKeyStorageLocation.LocalCurrentUser))
            {
                var machineDefaultLicense = _licenseKeyStorage.GetMachineDefaultLicense();
                // Only null is skipped here, so an empty stored machine key still gets converted
                // and may be added.
                if (machineDefaultLicense != null)
                {
                    string convertedLicense = await ConvertKeyAsync(machineDefaultLicense);
                    if (initialLicenses.All(l => l.licenseKey != convertedLicense))
                        extendedLicenseList.Add((convertedLicense, LicenseKeyStorageLocation.LocalMachine));
                }

                await AddUserAccountLicensesToAsync(extendedLicenseList);
            }

            return extendedLicenseList.ToArray();
        }

        private async Task<(string licenseKey, LicenseKeyStorageLocation storageLocation)[]> ConvertKeysAsync(IEnumerable<(string licenseKey, LicenseKeyStorageLocation storageLocation)> licenseKeys)
        {
            return await Task.WhenAll(licenseKeys.Select(async key =>
            {
                var convertedLicense = await ConvertKeyAsync(key.licenseKey);
                return (convertedLicense, key.storageLocation);
            }));
        }

        private async Task<string[]> ConvertKeysAsync(IEnumerable<string> licenseKeys)
        {
            return await Task.WhenAll(licenseKeys.Select(async key => await ConvertKeyAsync(key)));
        }

        private async Task<string> ConvertKeyAsync(string key)
        {
            var (status, convertedKey) = await _cryptoLicenseKeyConverter.CheckAndUpdateAsync(key);

            if (status != LicenseError.NoError)
                throw new InvalidOperationException("Crypto License conversion failed");

            return convertedKey;
        }

        private async Task AddUserAccountLicensesToAsync(List<(string licenseKey, LicenseKeyStorageLocation storageLocation)> licenses)
        {
            var userAccountLicenses = await _licenseKeyStorage.GetUserAccountLicensesAsync();

            if (userAccountLicenses != null)
            {
                // Account keys are converted before the duplicate check so that they compare
                // against already converted keys.
                var accountLicenses = (await ConvertKeysAsync(userAccountLicenses))
                    .Where(ul => licenses.All(l => l.licenseKey != ul))
                    .Select(x => (x, LicenseKeyStorageLocation.Account));

                licenses.AddRange(accountLicenses);
            }
        }

        /// <summary>
        /// Runs only when no key is stored anywhere; it falls back to the key known to the crypto
        /// license wrapper and saves it for the current user.
        /// </summary>
        private async Task<(IReadOnlyList<string>, LicenseKeyStorageLocation, bool)> InitializeLocalLicenseKeyStorageAsync()
        {
            var cryptoLicenseKey = _cryptoLicenseWrapper.GetLicenseKey();

            if (string.IsNullOrEmpty(cryptoLicenseKey))
            {
                // An empty user entry is written so that the crypto-wrapper fallback has a stored
                // result.
                TrySaveLicenseKey(DefaultLicenseKey, LicenseKeyStorageLocation.LocalCurrentUser);
                return GetDefaultKeyResponse();
            }

            var convertedLicenseKey = await ConvertAndSaveCryptoLicenseKeyAsync(cryptoLicenseKey, LicenseKeyStorageLocation.LocalCurrentUser);

            // This should not occur, because the keys stored in the recent locations are already converted and checked.
            if (string.IsNullOrEmpty(convertedLicenseKey))
                return GetDefaultKeyResponse();

            // The activation flag is taken straight from the machine-activated check.
            var needsActivation = _cryptoLicenseWrapper.IsCurrentMachineActivated();

            return (new[] { convertedLicenseKey }, LicenseKeyStorageLocation.LocalCurrentUser, needsActivation);
        }

        private async Task<(IReadOnlyList<string> licenseKeys, LicenseKeyStorageLocation storageLocation)> GetLicenseKeyFromStorageAsync()
        {
            var userLicenseKey = _licenseKeyStorage.GetUserLicense();
            if (!string.IsNullOrEmpty(userLicenseKey))
                return (new string[] { userLicenseKey }, LicenseKeyStorageLocation.LocalCurrentUser);

            var machineDefaultLicense = _licenseKeyStorage.GetMachineDefaultLicense();
            if (!string.IsNullOrEmpty(machineDefaultLicense))
                return (new string[] { machineDefaultLicense }, LicenseKeyStorageLocation.LocalMachine);

            var userAccountLicenses = await _licenseKeyStorage.GetUserAccountLicensesAsync();
            if (userAccountLicenses != null && userAccountLicenses.Any())
                return (userAccountLicenses, LicenseKeyStorageLocation.Account);

            // A null user read means no entry at all, so an empty list is returned, which triggers
            // initialization. An empty-string entry is instead returned as one key with location
            // None.
            if (userLicenseKey == null)
                return (new string[0], LicenseKeyStorageLocation.None);

            return (new string[] { userLicenseKey }, LicenseKeyStorageLocation.None);
        }

        private async Task<string> ConvertAndSaveCryptoLicenseKeyAsync(string licenseKey, LicenseKeyStorageLocation location)
        {
            var (licenseStatus, cryptoLicenseKey) = await _cryptoLicenseKeyConverter.CheckAndUpdateAsync(licenseKey);

            // If the server is unreachable the stored key is left untouched and empty is returned,
            // so a temporary outage does not overwrite the key.
            if (licenseStatus == LicenseError.ServiceIsUnavailable)
                return DefaultLicenseKey;

            // Any other error replaces the key with the empty default, and because that differs
            // from the input, the stored user key gets cleared.
            if (licenseStatus != LicenseError.NoError)
                cryptoLicenseKey = DefaultLicenseKey;

            if (licenseKey != cryptoLicenseKey)
                TrySaveLicenseKey(cryptoLicenseKey, location);

            return cryptoLicenseKey;
        }

        private void TrySaveLicenseKey(string licenseKey, LicenseKeyStorageLocation location)
        {
            try
            {
                // Only the current-user entry is ever written; machine and account keys are left
                // as they are.
                if (location == LicenseKeyStorageLocation.LocalCurrentUser)
                    _licenseKeyStorage.SaveUserLicense(licenseKey);
            }
            catch (Exception ex)
            {
                // Save failures are logged and swallowed, so the converted key is still returned
                // to the caller.
                _logger.LogException(ex);
            }
        }

        private static (IReadOnlyList<string>, LicenseKeyStorageLocation, bool) GetDefaultKeyResponse()
        {
            return (new[] { DefaultLicenseKey }, LicenseKeyStorageLocation.None, false);
        }
    }
}
