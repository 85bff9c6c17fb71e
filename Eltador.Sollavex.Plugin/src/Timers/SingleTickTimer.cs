/*
 * Wraps a System.Timers.Timer with AutoReset turned off, so that each Restart call leads to at
 * most one Tick after the given delay. A Tick handler can set Restart on the event args to
 * schedule one more tick with the same interval. Elapsed, and so Tick, is raised by
 * System.Timers.Timer on a thread-pool thread.
 */
using System;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Eltador.Sollavex.Plugin.Timers
{
    public sealed class SingleTickTimer : Disposable, ISingleTickTimer
    {
        private readonly Timer _internalTimer;

        public event EventHandler<SingleTickTimerEventArgs> Tick;

        public SingleTickTimer()
        {
            _internalTimer = new Timer { AutoReset = false };
            _internalTimer.Elapsed += TimerElapsed;
        }

        private void TimerElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            var eventArgs = new SingleTickTimerEventArgs();
            Tick?.Invoke(this, eventArgs);

            // The restart reuses the last Interval set by Restart.
            if (eventArgs.Restart)
            {
                _internalTimer.Start();
            }
        }

        public void Restart(TimeSpan delay)
        {
            // Stopping first restarts the countdown. For example, Restart(100 ms) called at 0 ms
            // and again at 50 ms gives a single tick at about 150 ms.
            _internalTimer.Stop();
            _internalTimer.Interval = delay.TotalMilliseconds;
            _internalTimer.Start();
        }

        public void Stop()
        {
            _internalTimer.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            _internalTimer.Dispose();
        }
    }

    public class SingleTickTimerEventArgs : EventArgs
    {
        public bool Restart { get; set; }
    }
}
