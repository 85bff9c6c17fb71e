/*
 * Manages which license key the application runs under: it loads stored keys, fetches information
 * for each key, ranks them, activates fixed licenses and keeps a license session running through a
 * session manager. EnterCriticalCodeAsync waits for the initialization task, then creates the
 * session manager under a semaphore and starts a session on the best-ranked license that succeeds;
 * later callers reuse that manager. Update, activation, deactivation, replacement and removal
 * publish their results through UpdateGraceAndSetLicenseStateAsync or SetLicenseState. Those
 * methods apply grace-period substitution, set SelectedLicense and AllLicenses, and raise the
 * change events. Grace-period key data held by the information provider is cleared when a key is
 * replaced or an account user becomes unauthenticated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Eltador.License.Dto;

namespace Eltador.License
{
    public sealed partial class EltadorLicense : IEltadorLicense, IDisposable
    {
        /// <summary>
        /// Removes every run of characters outside the allowed class, which keeps letters, digits
        /// and the listed symbols. For example, " AB CD-12\n" becomes "ABCD-12", so pasted
        /// whitespace and line breaks never reach the converter.
        /// </summary>
        private static readonly Regex LicenseKeySanitizer = new Regex(@"[^A-Za-z0-9+/=._\\-]+");

        private readonly ILogger _logger;
        private readonly LicenseKeyStorageWrapper _licenseKeyStorageWrapper;
        private readonly LicenseDialogManager _licenseDialogManager;
        private readonly LicenseClientWrapper _licenseClientWrapper;
        private readonly LicenseInformationProvider _licenseInformationProvider;
        private readonly CryptoLicenseKeyConverter _cryptoLicenseKeyConverter;
        private readonly LicenseSessionManagerFactory _licenseSessionManagerFactory;
        /// <summary>
        /// Guards session creation in EnterCriticalCodeAsync so that concurrent callers cannot each
        /// build a session manager.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        /// <summary>
        /// Volatile so that HasSession checks in methods that do not take the semaphore see the
        /// latest assignment or the null set by DisposeSessionManagerAsync.
        /// </summary>
        private volatile LicenseSessionManager _sessionManager;

        /// <summary>
        /// Awaited by EnterCriticalCodeAsync before the first session is created; UpdateAsync
        /// replaces it when no session exists yet.
        /// </summary>
        private Task _initializeTask;

        private bool HasSession => _sessionManager != null;

        public LicenseInfo SelectedLicense { get; private set; }
        public IReadOnlyList<LicenseInfo> AllLicenses { get; private set; }

        public event EventHandler SelectedLicenseChanged;
        public event EventHandler AllLicensesChanged;

        private async Task InitializeLicenseKeyAsync()
        {
            // needsActivation only matters for non-account keys, because account keys go through
            // ActivateFirstPossibleAsync regardless.
            var (rawLicenseKeys, location, needsActivation) = await _licenseKeyStorageWrapper.GetActiveLicenseKeysAsync();
            var licenses = await GetLicensesForKeysAsync(rawLicenseKeys, location);
            licenses = LicenseInfoPrioritizer.Prioritize(licenses);

            // First throws InvalidOperationException if the prioritized sequence is empty.
            var preferredLicense = licenses.First();

            if (location == LicenseKeyStorageLocation.Account)
            {
                // Activation changes the LicenseStatus of the licenses it touches, so the list is
                // prioritized again before falling back to its head.
                var lic = await ActivateFirstPossibleAsync(licenses.Where(l => l.LicenseData.Type == LicenseType.Fixed));

                licenses = LicenseInfoPrioritizer.Prioritize(licenses);
                preferredLicense = lic ?? licenses.First();
            }
            else if (needsActivation && preferredLicense.LicenseStatus.Error == LicenseError.NoError && preferredLicense.LicenseData.Type == LicenseType.Fixed && !preferredLicense.LicenseStatus.OccupiesSeat)
            {
                // Reached only for a fixed license that has no error and does not yet hold a seat;
                // every other case keeps the fetched status unchanged.
                preferredLicense.LicenseStatus = await _licenseClientWrapper.ActivateFixedLicenseAsync(preferredLicense.LicenseKey);
            }

            await UpdateGraceAndSetLicenseStateAsync(preferredLicense, licenses);
        }

        /// <summary>
        /// Walks fixed licenses in priority order and returns the first one that already holds a
        /// seat or whose activation returns NoError. It returns null if none qualifies or the
        /// sequence is empty, and the statuses of failed attempts stay written on their LicenseInfo
        /// objects.
        /// </summary>
        private async Task<LicenseInfo> ActivateFirstPossibleAsync(IEnumerable<LicenseInfo> fixedLicenses)
        {
            foreach (var license in fixedLicenses)
            {
                if (license.LicenseStatus.OccupiesSeat)
                {
                    return license;
                }

                license.LicenseStatus = await _licenseClientWrapper.ActivateFixedLicenseAsync(license.LicenseKey);
                if (license.LicenseStatus.Error == LicenseError.NoError)
                {
                    return license;
                }
            }

            return null;
        }

        public async Task<LicenseError> SetNewLicenseKeyAsync(string licenseKey)
        {
            // A null key becomes empty, and after sanitizing, an input made only of stripped
            // characters is also empty, so both cases return InvalidKey without any network call.
            licenseKey = SanitizeLicenseKey(licenseKey ?? string.Empty);

            if (string.IsNullOrEmpty(licenseKey))
            {
                return LicenseError.InvalidKey;
            }

            // The converted key, not the user's input, is the key that is stored and activated
            // from here on.
            var (error, convertedLicenseKey) = await _cryptoLicenseKeyConverter.CheckAndUpdateAsync(licenseKey);

            if (error != LicenseError.NoError)
            {
                _logger.LogInformation($"Tried to upgrade a new license key, got error: {error}");
                return error;
            }

            var license = await _licenseInformationProvider.GetLicenseAsync(convertedLicenseKey);

            if (license.LicenseStatus.Error != LicenseError.NoError)
            {
                _logger.LogInformation($"Tried to get information for a new license key, got error: {license.LicenseStatus.Error}");
                return license.LicenseStatus.Error;
            }

            // SelectedLicense is the license being replaced; after this call it refers to the new
            // license, which the log line below reads.
            var result = await ReplaceLicenseKeyAsync(SelectedLicense, convertedLicenseKey, license);
            _logger.LogInformation($"A new license key is activated: license type: {SelectedLicense.LicenseData.Type}, feature set: {SelectedLicense.LicenseStatus.FeatureSet}, error status: {SelectedLicense.LicenseStatus.Error}");
            return result;
        }

        public async Task<ILicenseSession> EnterCriticalCodeAsync(bool silent = false)
        {
            // Throws TimeoutException if another caller holds the semaphore for more than 10
            // seconds.
            if (!await _semaphore.WaitAsync(TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException();
            }

            try
            {
                if (!HasSession)
                {
                    try
                    {
                        // A failed initialization is tolerated when not silent: the dialog is
                        // shown and a session is still attempted with whatever AllLicenses holds.
                        // In silent mode the exception propagates and no manager is created.
                        await _initializeTask;
                    }
                    catch when (!silent)
                    {
                        _licenseDialogManager.ShowLicenseDialog(LicenseType.Undefined, LicenseError.GracePeriod,
                            isPromo: false);
                    }

                    _sessionManager = _licenseSessionManagerFactory.Create();
                    _sessionManager.OnHeartbeat += SessionManager_OnHeartbeat;
                    _sessionManager.OnDispose += SessionManager_OnDispose;

                    // Works on clones so that status changes made while starting sessions do not
                    // alter the published AllLicenses before SetLicenseState replaces it.
                    var licenses = AllLicenses.Select(l => l.Clone()).ToArray();

                    try
                    {
                        await StartSessionAsync(licenses, silent);
                    }
                    catch
                    {
                        // Unsubscribes and nulls the manager so that a failed start leaves
                        // HasSession false and the next call retries from scratch.
                        await DisposeSessionManagerAsync();

                        throw;
                    }
                }

                // Every caller, including the one that created the session, receives its own
                // session object from the shared manager.
                return _sessionManager.GenerateLicenseSession();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public async Task<LicenseError> ActivateAsync(LicenseInfo license = null)
        {
            license = license ?? SelectedLicense;

            // Non-fixed licenses and licenses that already hold a seat need no activation and
            // report success.
            if (license.LicenseData.Type != LicenseType.Fixed || license.LicenseStatus.OccupiesSeat)
            {
                return LicenseError.NoError;
            }

            var licenseStatus = await _licenseClientWrapper.ActivateFixedLicenseAsync(license.LicenseKey);

            if (HasSession)
            {
                // When a session is running, its refreshed status replaces the activation result,
                // so the returned error reflects the session.
                licenseStatus = await _sessionManager.UpdateSessionAsync();
            }

            await UpdateSelectedLicenseStatusAsync(license, licenseStatus);

            return licenseStatus.Error;
        }

        public async Task<LicenseError> DeactivateAsync(LicenseInfo license = null)
        {
            license = license ?? SelectedLicense;

            // Only a fixed license stored for the local current user that holds a seat is
            // deactivated; any other license returns NoError unchanged.
            if (license.LicenseData.Type != LicenseType.Fixed ||
                !license.LicenseStatus.OccupiesSeat ||
                license.LicenseKeyStorageLocation != LicenseKeyStorageLocation.LocalCurrentUser)
            {
                return LicenseError.NoError;
            }

            var licenseStatus = await _licenseClientWrapper.DeactivateFixedLicenseAsync(license.LicenseKey);

            if (HasSession)
            {
                licenseStatus = await _sessionManager.UpdateSessionAsync();
            }

            await UpdateSelectedLicenseStatusAsync(license, licenseStatus);

            return licenseStatus.Error;
        }

        public async Task UpdateAsync()
        {
            if (HasSession)
            {
                var licenseStatus = await _sessionManager.UpdateSessionAsync();
                var (rawLicenseKeys, location, _) = await _licenseKeyStorageWrapper.GetActiveLicenseKeysAsync();

                // Compares the refreshed status against the freshly read keys and may switch the
                // session to another license.
                await TryStartSessionWithBetterLicenseAndUpdateSessionInfoAsync(licenseStatus, rawLicenseKeys, location);
            }
            else
            {
                // Storing the task lets a later EnterCriticalCodeAsync await this same
                // initialization instead of starting another.
                _initializeTask = InitializeLicenseKeyAsync();
                await _initializeTask;
            }
        }

        public async Task UpdateAuthenticationAsync(Eltador.Account.Authentication.AuthenticationStatus authenticationStatus)
        {
            var selectedLicenseLocation = SelectedLicense.LicenseKeyStorageLocation;
            if (authenticationStatus == Eltador.Account.Authentication.AuthenticationStatus.UNAUTHENTICATED &&
                selectedLicenseLocation == LicenseKeyStorageLocation.Account)
            {
                // If we have an unauthenticated user and we selected Account-Licenses we need to deactivate
                // all Account-Fixed-Licenses
                foreach (var license in AllLicenses.Where(l => l.LicenseData.Type == LicenseType.Fixed))
                {
                    await _licenseClientWrapper.DeactivateFixedLicenseAsync(license.LicenseKey);
                }

                // Without grace data, UpdateGracePeriodStateAsync can no longer substitute
                // grace-period license data during the update that follows.
                _licenseInformationProvider.RemoveGracePeriodKeyData();
            }

            await UpdateAsync();
        }

        public async Task<LicenseError> RemoveAsync(LicenseInfo license = null)
        {
            license = license ?? SelectedLicense;

            // Licenses from other storage locations are left in place, and the call reports
            // NoError.
            if (license.LicenseKeyStorageLocation == LicenseKeyStorageLocation.LocalCurrentUser)
            {
                // Passing a null key and a default LicenseInfo makes ReplaceLicenseKeyAsync
                // re-read storage; if storage reports another key, that key's information is
                // fetched.
                return await ReplaceLicenseKeyAsync(license, null, LicenseInfo.Default());
            }

            return LicenseError.NoError;
        }

        public void Dispose()
        {
            if (HasSession)
            {
                DisposeSessionManagerAsync().GetAwaiter().GetResult();
            }

            _semaphore.Dispose();
        }

        private bool IsSelectedLicenseLost(LicenseInfo[] licenses)
        {
            // Also true for an empty array, because All returns true when there are no elements.
            return licenses.All(l => l.LicenseKey != SelectedLicense.LicenseKey);
        }

        private async Task StartSessionAsync(LicenseInfo[] licenses, bool silent)
        {
            try
            {
                var lastSessionLicense = await StartSessionForBestLicenseAsync(licenses);

                await UpdateGraceAndSetLicenseStateAsync(lastSessionLicense, licenses);

                var error = SelectedLicense.LicenseStatus.Error;
                var disableAppHosting = SelectedLicense.LicenseData.Flags.HasFlag(LicenseFlags.AppHostingDisabled);

                // A silent caller cannot show a dialog, so an error on a license that does not
                // disable app hosting aborts with LicenseDialogQuitException instead.
                if (silent && error != LicenseError.NoError && !disableAppHosting)
                {
                    throw new LicenseDialogQuitException();
                }

                _licenseDialogManager.ShowLicenseDialog(SelectedLicense.LicenseData.Type, error, disableAppHosting);
            }
            catch (Exception ex)
            {
                // LicenseDialogQuitException is expected control flow and is not logged; every
                // exception still ends the session and is rethrown.
                if (!(ex is LicenseDialogQuitException))
                {
                    _logger.LogException(ex);
                }

                if (_sessionManager != null)
                {
                    await _sessionManager.EndSessionAsync();
                }

                throw;
            }
        }

        /// <summary>
        /// Tries licenses in order and ends the previous attempt's session before starting the
        /// next. It stops at the first NoError. Example: A fails, then A's session is ended and B
        /// starts with NoError, so B is returned. If all fail, the last one tried is returned with
        /// its error; an empty sequence returns null.
        /// </summary>
        private async Task<LicenseInfo> StartSessionForBestLicenseAsync(IEnumerable<LicenseInfo> prioritizedLicenseList)
        {
            LicenseInfo lastSessionLicense = null;

            foreach (var bestLicense in prioritizedLicenseList)
            {
                if (lastSessionLicense != null)
                {
                    lastSessionLicense.LicenseStatus = await _sessionManager.EndSessionAsync();
                }

                bestLicense.LicenseStatus = await _sessionManager.StartSessionAsync(bestLicense.LicenseKey, bestLicense.LicenseData.Type == LicenseType.Offline);
                lastSessionLicense = bestLicense;

                if (bestLicense.LicenseStatus.Error == LicenseError.NoError)
                {
                    break;
                }
            }

            return lastSessionLicense;
        }

        private async Task TryStartSessionWithBetterLicenseAndUpdateSessionInfoAsync(LicenseStatus licenseStatus, IEnumerable<string> licenseKeys, LicenseKeyStorageLocation location)
        {
            var licenses = await GetLicensesForKeysAsync(licenseKeys, location);
            licenses = LicenseInfoPrioritizer.Prioritize(licenses);

            // If the selected key is no longer among the stored keys, a full session start over
            // the new list replaces it.
            if (IsSelectedLicenseLost(licenses))
            {
                await StartSessionAsync(licenses, silent: false);
                return;
            }

            // A license that holds a seat, or keys not stored in the account, keep the current
            // license and only refresh its status.
            if (licenseStatus.OccupiesSeat || location != LicenseKeyStorageLocation.Account)
            {
                await UpdateSelectedLicenseStatusAsync(SelectedLicense, licenseStatus);
                return;
            }

            var potentialBetterLicense = LicenseInfoPrioritizer.GetHighestPrioritizedLicense(licenses);

            if (potentialBetterLicense == null || potentialBetterLicense.LicenseKey == SelectedLicense.LicenseKey)
            {
                await UpdateSelectedLicenseStatusAsync(SelectedLicense, licenseStatus);
                return;
            }

            // Cannot throw here, because IsSelectedLicenseLost already confirmed that the selected
            // key is in the list.
            var oldLicense = licenses.First(l => l.LicenseKey == SelectedLicense.LicenseKey);
            oldLicense.LicenseStatus = await _sessionManager.EndSessionAsync();
            // Offline is passed as false because this branch is reached only for account-stored
            // keys.
            potentialBetterLicense.LicenseStatus = await _sessionManager.StartSessionAsync(potentialBetterLicense.LicenseKey, isOfflineLicenseKey: false);

            await UpdateGraceAndSetLicenseStateAsync(potentialBetterLicense, licenses);
        }

        private async Task<LicenseInfo[]> GetLicensesForKeysAsync(IEnumerable<string> licenseKeys, LicenseKeyStorageLocation storageLocation)
        {
            // Fetches all keys concurrently; Task.WhenAll returns the results in the same order as
            // the input keys.
            return await Task.WhenAll(licenseKeys.Select(async licenseKey =>
            {
                var licenseInformation = await _licenseInformationProvider.GetLicenseAsync(licenseKey);

                return new LicenseInfo
                {
                    LicenseKey = licenseKey,
                    LicenseId = licenseInformation.LicenseId,
                    LicenseData = licenseInformation.LicenseData,
                    LicenseStatus = licenseInformation.LicenseStatus,
                    LicenseKeyStorageLocation = storageLocation
                };
            }));
        }

        /// <summary>
        /// Order matters: the old session is ended and a local fixed license is deactivated before
        /// the new key is stored, so the old seat is released first. The stored key is then read
        /// back, and the fetched license is reused only when it matches that key and has status and
        /// data. AllLicenses is reduced to this single license.
        /// </summary>
        private async Task<LicenseError> ReplaceLicenseKeyAsync(LicenseInfo oldLicense, string newLicenseKey, LicenseInfo license)
        {
            if (HasSession)
            {
                oldLicense.LicenseStatus = await _sessionManager.EndSessionAsync();

                if (oldLicense.LicenseStatus.Error != LicenseError.NoError)
                {
                    _logger.LogWarning($"License session was not ended correctly with an error: {oldLicense.LicenseStatus.Error}");
                }
            }

            if (oldLicense.LicenseData.Type == LicenseType.Fixed && oldLicense.LicenseKeyStorageLocation == LicenseKeyStorageLocation.LocalCurrentUser)
            {
                oldLicense.LicenseStatus = await _licenseClientWrapper.DeactivateFixedLicenseAsync(oldLicense.LicenseKey);

                if (oldLicense.LicenseStatus.Error != LicenseError.NoError)
                {
                    _logger.LogWarning($"License was not deactivated correctly with an error: {oldLicense.LicenseStatus.Error}");
                }
            }

            // Grace data belongs to the old key and must not be substituted for the new one.
            _licenseInformationProvider.RemoveGracePeriodKeyData();

            _licenseKeyStorageWrapper.UpdateLicenseKey(newLicenseKey);
            var (licenseKey, licenseKeyStorageLocation, _) = await _licenseKeyStorageWrapper.GetLicenseKeyAsync();

            if (licenseKey != newLicenseKey || license.LicenseStatus == null || license.LicenseData == null)
            {
                license = await _licenseInformationProvider.GetLicenseAsync(licenseKey);
            }

            if (license.LicenseData.Type == LicenseType.Fixed)
            {
                license.LicenseStatus = await _licenseClientWrapper.ActivateFixedLicenseAsync(licenseKey);
            }

            if (HasSession)
            {
                license.LicenseStatus = await _sessionManager.StartSessionAsync(licenseKey, license.LicenseData.Type == LicenseType.Offline);
            }

            // Clones the license so that the published SelectedLicense is not the object the
            // caller passed in.
            license = license.Clone();
            license.LicenseKey = licenseKey;
            license.LicenseKeyStorageLocation = licenseKeyStorageLocation;
            SetLicenseState(license, new[] { license });

            return license.LicenseStatus.Error;
        }

        private static string SanitizeLicenseKey(string licenseKey)
        {
            return LicenseKeySanitizer.Replace(licenseKey, string.Empty);
        }

        private async Task<LicenseInfo> UpdateGracePeriodStateAsync(LicenseInfo license)
        {
            // During heartbeat calls the server might send a grace period status.
            // As long as the grace period data is available we return the grace period license data.
            // Otherwise, for licenses given by license, we request the actual license data.
            if (license.LicenseStatus.Error == LicenseError.GracePeriod && _licenseInformationProvider.TryGetGracePeriodKeyData(out var gracePeriodKeyData))
            {
                // While grace data is available, a grace-period error is reported as NoError
                // together with the grace-period license data.
                license.LicenseStatus = LicenseInformationHelper.GetLicenseStatus(LicenseError.NoError);
                license.LicenseData = LicenseInformationHelper.GetGracePeriodLicenseData(gracePeriodKeyData);
            }
            else if (license.LicenseStatus.Error != LicenseError.GracePeriod && license.LicenseData.Type == LicenseType.GracePeriod)
            {
                // The license still carries grace-period data but the status is no longer a grace
                // error, so its real data is fetched; the status is kept as received.
                var actualLicenseInformation = await _licenseInformationProvider.GetLicenseAsync(license.LicenseKey);
                license.LicenseData = actualLicenseInformation.LicenseData;
            }

            return license;
        }

        private async Task UpdateSelectedLicenseStatusAsync(LicenseInfo licenseInfo, LicenseStatus licenseStatus)
        {
            // Clones AllLicenses so the published list is replaced as a whole rather than modified
            // in place. First throws if the key is not among AllLicenses.
            var licenses = AllLicenses.Select(l => l.Clone()).ToArray();
            var license = licenses.First(l => l.LicenseKey == licenseInfo.LicenseKey);
            license.LicenseStatus = licenseStatus;

            await UpdateGraceAndSetLicenseStateAsync(license, licenses);
        }

        private async Task UpdateGraceAndSetLicenseStateAsync(LicenseInfo license, LicenseInfo[] licenses)
        {
            license = await UpdateGracePeriodStateAsync(license);

            SetLicenseState(license, licenses);
        }

        private void SetLicenseState(LicenseInfo newSelectedLicense, LicenseInfo[] licenses)
        {
            // Computed before the properties are overwritten; a difference in status, data or id
            // counts as a change.
            var licenseChanged =
                !LicenseStatusEqualityComparer.Default.Equals(newSelectedLicense.LicenseStatus, SelectedLicense.LicenseStatus) ||
                !LicenseDataEqualityComparer.Default.Equals(newSelectedLicense.LicenseData, SelectedLicense.LicenseData) ||
                !string.Equals(newSelectedLicense.LicenseId, SelectedLicense.LicenseId, StringComparison.Ordinal);

            AllLicenses = licenses;
            SelectedLicense = newSelectedLicense;

            try
            {
                if (licenseChanged)
                {
                    SelectedLicenseChanged?.Invoke(this, EventArgs.Empty);
                }

                // Raised on every call, even when the selected license is unchanged.
                AllLicensesChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // Handler exceptions are logged and swallowed, so the new state stays set and the
                // caller is not interrupted.
                _logger.LogException(ex);
            }
        }

        private async Task DisposeSessionManagerAsync()
        {
            // Handlers are detached before disposing so that the disposing manager raises no
            // events into this instance.
            _sessionManager.OnHeartbeat -= SessionManager_OnHeartbeat;
            _sessionManager.OnDispose -= SessionManager_OnDispose;

            await _sessionManager.DisposeAsync();
            _sessionManager = null;
        }
    }
}
