/*
 * Keeps one license session alive and reports its status, either online through the license client
 * or offline by validating the key locally against the machine fingerprint. After each start or
 * update, a timer is rescheduled from the remaining validity: shortly before an online session
 * lapses, at an offline key's expiry, or every five minutes while the service is unavailable;
 * ticks go to Timer_OnTick. Callers hold reference-counted LicenseSession handles from
 * GenerateLicenseSession; ending the last one disposes the manager, which ends the session, raises
 * OnDispose and frees the timer and semaphore.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.License.Dto;
using Eltador.License.Utils;
using Eltador.Time;

namespace Eltador.License
{
    public sealed partial class LicenseSessionManager
    {
        /// <summary>
        /// Retry period used when the server reports that the service is unavailable.
        /// </summary>
        private static readonly TimeSpan DefaultPingInterval = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Lower clamp, so an already elapsed validity still yields a 1-second retry rather than a
        /// negative period.
        /// </summary>
        private static readonly TimeSpan MinPingInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Upper clamp, which keeps the period within what Timer.Change accepts, e.g. for the
        /// DateTime.MaxValue expiry given to an invalid offline key.
        /// </summary>
        private static readonly TimeSpan MaxPingInterval = TimeSpan.FromDays(1);

        /// <summary>
        /// Subtracted together with a random 0 to 30 seconds when randomizing, so the heartbeat
        /// arrives before the server-side validity ends.
        /// </summary>
        private static readonly TimeSpan NetworkSafetyInterval = TimeSpan.FromSeconds(30);

        private static readonly TimeSpan RandomizationInterval = TimeSpan.FromSeconds(30);

        private readonly ILogger _logger;
        private readonly IDateTimeProvider _dateTimeProvider;
        private readonly LicenseClientWrapper _licenseClient;
        private readonly IFingerprintProvider _fingerprintProvider;
        private readonly IClientLicenseCrypto _clientLicenseCrypto;

        /// <summary>
        /// Timer that is triggered by the sessions to start a heart-beat.
        /// </summary>
        private readonly Timer _timer;

        /// <summary>
        /// Lets only one online EndSessionAsync run at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        /// <summary>
        /// Server-issued key of the current online session; null when no online session is active.
        /// </summary>
        private string _sessionKey;
        private bool _isOfflineSession;
        /// <summary>
        /// Set to 1 once by DisposeAsync via Interlocked and read by the session handles.
        /// </summary>
        private int _isDisposed;

        public LicenseSessionManager(
            ILogger logger,
            IDateTimeProvider dateTimeProvider,
            LicenseClientWrapper licenseClient,
            IFingerprintProvider fingerprintProvider,
            IClientLicenseCrypto clientLicenseCrypto)
        {
            _logger = logger;
            _dateTimeProvider = dateTimeProvider;
            _licenseClient = licenseClient;
            _fingerprintProvider = fingerprintProvider;
            _clientLicenseCrypto = clientLicenseCrypto;

            // Created stopped; a due time and period are first set when a session is started or
            // updated.
            _timer = new Timer(Timer_OnTick, null, Timeout.Infinite, Timeout.Infinite);
            _semaphore = new SemaphoreSlim(1, 1);
        }

        public string LicenseKey { get; private set; } = null;

        /// <summary>
        /// Called when the session gets disposed and stops sending heart-beats.
        /// </summary>
        public event EventHandler<LicenseStatus> OnDispose;

        /// <summary>
        /// Callend when the session get a successful heart-beat response.
        /// </summary>
        public event EventHandler<LicenseStatus> OnHeartbeat;

        /// <summary>
        /// Any current online session is ended first; an error from ending is logged as a warning,
        /// not returned. The key and mode are stored before contacting the server, so
        /// UpdateSessionAsync can retry with them if no session key comes back.
        /// </summary>
        public async Task<LicenseStatus> StartSessionAsync(string licenseKey, bool isOfflineLicenseKey)
        {
            if (_sessionKey is not null)
            {
                var endSessionStatus = await EndSessionAsync();

                if (endSessionStatus.Error != LicenseError.NoError)
                {
                    _logger.LogWarning($"License session was not ended correctly with an error: {endSessionStatus.Error}");
                }
            }

            LicenseKey = licenseKey;
            _isOfflineSession = isOfflineLicenseKey;

            if (_isOfflineSession)
            {
                return StartOrContinueOfflineSession();
            }

            var result = await _licenseClient.StartSessionAsync(licenseKey);
            UpdateOnlineSession(result);
            return result.LicenseStatus;
        }

        /// <summary>
        /// Offline sessions are revalidated locally; an online manager without a session key starts
        /// a new one with the stored license key; otherwise the server session is continued and the
        /// timer rescheduled.
        /// </summary>
        public async Task<LicenseStatus> UpdateSessionAsync()
        {
            if (_isOfflineSession)
            {
                return StartOrContinueOfflineSession();
            }

            if (_sessionKey is null)
            {
                return await StartSessionAsync(LicenseKey, _isOfflineSession);
            }

            var result = await _licenseClient.ContinueSessionAsync(_sessionKey);
            UpdateOnlineSession(result);
            return result.LicenseStatus;
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        /// <returns>The return is only really relevant when the <see cref="LicenseClient"/> is used.</returns>
        public async Task<LicenseStatus> EndSessionAsync()
        {
            if (_isOfflineSession)
            {
                return EndOfflineSession();
            }

            // If the semaphore isn't free within 10 seconds, TimeoutException is thrown and
            // nothing is ended.
            if (!await _semaphore.WaitAsync(TimeSpan.FromSeconds(10)))
            {
                throw new TimeoutException();
            }

            try
            {
                if (_sessionKey is not null)
                {
                    // Timer and key change only after the server call returns, so if it throws
                    // they stay as they were; finally still releases the semaphore.
                    var endLicenseStatus = await _licenseClient.EndSessionAsync(_sessionKey);
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    _sessionKey = null;
                    return endLicenseStatus;
                }
            }
            finally
            {
                _semaphore.Release();
            }

            // With no online session key there is nothing to end, so a no-error status is
            // returned.
            return LicenseInformationHelper.GetLicenseStatus(LicenseError.NoError);
        }

        /// <summary>
        /// Refreshes the session and raises OnHeartbeat with whatever status comes back, error
        /// statuses included.
        /// </summary>
        private async Task ContinueSessionAsync()
        {
            var licenseStatus = await UpdateSessionAsync();
            OnHeartbeat?.Invoke(this, licenseStatus);
        }

        private void UpdateOnlineSession(LicenseSessionInformation sessionInformation)
        {
            // A result without a session key keeps the previous key.
            if (sessionInformation.SessionKey is not null)
            {
                _sessionKey = sessionInformation.SessionKey;
            }

            // While the service is unavailable, retry every 5 minutes without randomization,
            // whatever validity was reported.
            if (sessionInformation.LicenseStatus.Error == LicenseError.ServiceIsUnavailable)
            {
                ChangeTimerInterval(DefaultPingInterval, randomizeTimerInterval: false);
                return;
            }

            var validUntil = sessionInformation.SessionValidUntil;

            // If the reported validity is not in the future, the timer keeps its previous
            // schedule. Example: valid for 10 more minutes gives 600 s minus 0 to 30 s random
            // minus 30 s, so the next ping comes after 540 to 570 s.
            if (validUntil > _dateTimeProvider.UtcNow)
            {
                ChangeTimerInterval(validUntil, randomizeTimerInterval: true);
            }
        }

        /// <summary>
        /// Validates the key and schedules the next check exactly at the key's expiry, without
        /// randomization.
        /// </summary>
        private LicenseStatus StartOrContinueOfflineSession()
        {
            var (validationResult, sessionTimeout) = GetOfflineSessionData();
            ChangeTimerInterval(sessionTimeout, randomizeTimerInterval: false);

            return validationResult;
        }

        /// <summary>
        /// Returns the key's current validation status and stops the timer; no server is contacted.
        /// </summary>
        private LicenseStatus EndOfflineSession()
        {
            var (validationResult, _) = GetOfflineSessionData();
            _timer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            return validationResult;
        }

        private (LicenseStatus validationResult, DateTime sessionExpirationTime) GetOfflineSessionData()
        {
            var fingerprint = _fingerprintProvider.GetFingerprint();
            // The key is checked against this machine's fingerprint; parsed is read only when
            // validation succeeded.
            var result = _clientLicenseCrypto.ParseAndValidateLicenseKey<OfflineKeyData>(LicenseKey, fingerprint, out var parsed);
            // An invalid key gets DateTime.MaxValue, which CalculatePingInterval clamps to one
            // day.
            var sessionTimeout = result is LicenseError.NoError ? parsed.Expires : DateTime.MaxValue;

            return (LicenseInformationHelper.GetLicenseStatus(result), sessionTimeout);
        }

        /// <summary>
        /// Calculates and changes the heart-beat interval.
        /// </summary>
        private void ChangeTimerInterval(DateTime sessionValidUntil, bool randomizeTimerInterval)
        {
            // Converts an absolute UTC expiry into remaining time using the injected clock.
            ChangeTimerInterval(sessionValidUntil - _dateTimeProvider.UtcNow, randomizeTimerInterval);
        }

        private void ChangeTimerInterval(TimeSpan sessionDuration, bool randomizeTimerInterval)
        {
            var pingInterval = CalculatePingInterval(sessionDuration, randomizeTimerInterval);
            // Due time and period are equal, so the timer repeats at this interval until
            // rescheduled.
            _timer.Change(pingInterval, pingInterval);
        }

        /// <summary>
        /// Ends the session and raises OnDispose, then always frees the timer and semaphore; errors
        /// are logged and not rethrown.
        /// </summary>
        public async Task DisposeAsync()
        {
            // Only the first call proceeds; later and concurrent calls return immediately.
            if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) != 0)
            {
                return;
            }

            // Handles still open at this point report IsExpired from now on.
            if (_sessionCount != 0)
            {
                var message = $"Session manager disposed while still having {_sessionCount} active sessions!";
                _logger.LogCritical(message);
            }

            try
            {
                var endSessionStatus = await EndSessionAsync();

                OnDispose?.Invoke(this, endSessionStatus);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }
            finally
            {
                _timer.Dispose();
                _semaphore.Dispose();
            }
        }

        /// <summary>
        /// Calculates the next possible heart-beat interval.
        /// Adds a random time to spread out the load form multiple clients.
        /// </summary>
        /// <param name="licenseAliveTime">Amount of time till the license becomes invalid again. This can be because the seat timed out or the offline key expires.</param>
        /// <param name="randomizeTimerInterval">If true, adds additional safe time and randomizes the ping interval based on the maximal ping amount.</param>
        /// <returns>The interval in which the heart-beat is sent.</returns>
        private static TimeSpan CalculatePingInterval(TimeSpan licenseAliveTime, bool randomizeTimerInterval)
        {
            TimeSpan allowedTime = licenseAliveTime;

            if (randomizeTimerInterval)
            {
                // A new Random per call; the subtracted offset is uniform between 0 and 30
                // seconds.
                var randomSpan = new Random();
                allowedTime -= TimeSpan.FromSeconds(randomSpan.NextDouble() * RandomizationInterval.TotalSeconds);
                allowedTime -= NetworkSafetyInterval;
            }

            // Clamped to 1 second through 1 day, e.g. an offline key expiring in 2 hours gives
            // exactly 2 hours, and a past expiry gives 1 second.
            if (allowedTime > MaxPingInterval)
            {
                return MaxPingInterval;
            }

            if (allowedTime < MinPingInterval)
            {
                return MinPingInterval;
            }

            return allowedTime;
        }

        /// <summary>
        /// Number of handles from GenerateLicenseSession not yet ended; changed only through
        /// Interlocked.
        /// </summary>
        private int _sessionCount = 0;

        /// <summary>
        /// Each handle must be ended once; when the count drops back to zero the manager disposes
        /// itself, after which new handles report IsExpired at once.
        /// </summary>
        public ILicenseSession GenerateLicenseSession()
        {
            Interlocked.Increment(ref _sessionCount);
            return new LicenseSession(this);
        }

        private async Task EndLicenseSessionAsync()
        {
            // Checked before decrementing, so ending a handle after the manager was disposed
            // throws and leaves the count unchanged.
            if (_isDisposed != 0)
            {
                throw new ObjectDisposedException(null);
            }

            var sessionCount = Interlocked.Decrement(ref _sessionCount);

            // Only the handle that brings the count to zero triggers disposal.
            if (sessionCount == 0)
            {
                await DisposeAsync();
            }
        }

        /// <summary>
        /// Reference-counted view of the manager; ending it releases one count, and it cannot be
        /// ended twice.
        /// </summary>
        private sealed class LicenseSession : ILicenseSession, IDisposable
        {
            private readonly LicenseSessionManager _manager;
            private int _disposed = 0;

            /// <summary>
            /// Takes the license key from its parent.
            /// </summary>
            public string LicenseKey
            {
                get
                {
                    // Throws once this handle has ended or the manager was disposed.
                    if (IsExpired)
                    {
                        throw new ObjectDisposedException(null);
                    }

                    return _manager.LicenseKey;
                }
            }

            /// <summary>
            /// If this session can be used.
            /// </summary>
            public bool IsExpired => _disposed != 0 || _manager._isDisposed != 0;

            public LicenseSession(LicenseSessionManager manager)
            {
                _manager = manager;
            }

            public Task EndSessionAsync()
            {
                // The first call marks the handle ended; every later call throws
                // ObjectDisposedException.
                if (Interlocked.CompareExchange(ref _disposed, 1, 0) != 0)
                {
                    throw new ObjectDisposedException(null);
                }

                return _manager.EndLicenseSessionAsync();
            }

            void IDisposable.Dispose()
            {
                try
                {
                    // Blocks on the asynchronous end so the handle works with IDisposable; for the
                    // last handle this also waits for the manager's disposal and its server call.
                    EndSessionAsync().GetAwaiter().GetResult();
                }
                catch (ObjectDisposedException ex)
                {
                    // Is handled when Dispose is called multiple times.
                    _manager._logger.LogException(ex);
                }
            }
        }
    }
}
