using System;

namespace Eltador
{
    /// <summary>
    /// WeakSubscriptionLifetime object used to keep track of the lifetime of an event handler subscription.
    /// </summary>
    public sealed class WeakSubscriptionLifetime : IWeakSubscriptionLifetime, IDisposable
    {
        /// <summary>
        /// Occurs when this instance is disposed of.
        /// </summary>
        public event EventHandler Terminated;

        /// <summary>
        /// Performs the actual disposing.
        /// </summary>
        public void Dispose()
        {
            // Raised on every call. Subscription collections detach on the first one, so later
            // calls reach only other listeners.
            this.Terminated?.Invoke(this, EventArgs.Empty);
        }
    }
}
