/*
 * Supplies a UTC clock anchored to the last time passed to SetCurrentTime and advanced by a
 * Stopwatch, so changes to the local system clock after syncing do not affect it.
 */
using Eltador.Time;
using System;
using System.Diagnostics;

namespace Eltador.License
{
    public class LicenseDateTimeProvider : IDateTimeProvider
    {
        private readonly Stopwatch _stopwatch;

        private DateTime _syncDateTime;

        /// <summary>
        /// <inheritdoc cref="IDateTimeProvider.UtcNow"/>
        /// </summary>
        public DateTime UtcNow => GetCurrentTime();

        public LicenseDateTimeProvider()
        {
            _stopwatch = new Stopwatch();
            SetCurrentTime(DateTime.UtcNow);
        }

        public void SetCurrentTime(DateTime currentTime)
        {
            if (currentTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException("DateTime should be in UTC format", nameof(currentTime));
            }

            _syncDateTime = currentTime;
            _stopwatch.Restart();
        }

        private DateTime GetCurrentTime()
        {
            // Example: after a sync to time T, a read 90 seconds later returns T plus 90 seconds.
            return _syncDateTime + _stopwatch.Elapsed;
        }
    }
}
