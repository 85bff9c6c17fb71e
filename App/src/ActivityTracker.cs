/*
 * Counts open activity scopes: BeginActivity raises a shared depth, and each returned scope lowers
 * it once on disposal, so overlapping scopes keep IsActive true until the last one ends.
 */
using System;
using System.Threading;

namespace App
{
    public class ActivityTracker
    {
        private int _registerDepth;

        public bool IsActive
        {
            get { return _registerDepth > 0; }
        }

        public IDisposable BeginActivity()
        {
            Interlocked.Increment(ref _registerDepth);
            return new ActivityScope(this);
        }

        private class ActivityScope : DisposableBase
        {
            private readonly ActivityTracker _tracker;
            private bool _disposed;

            public ActivityScope(ActivityTracker tracker)
            {
                _tracker = tracker;
            }

            protected override void Dispose(bool disposing)
            {
                if (!_disposed)
                {
                    // The flag is set before decrementing, so disposing the same scope again
                    // leaves the depth unchanged.
                    _disposed = true;
                    Interlocked.Decrement(ref _tracker._registerDepth);
                }
                base.Dispose(disposing);
            }
        }
    }
}
