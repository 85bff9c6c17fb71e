/*
 * NotifyAsync raises the Notified event through EventDispatcher, passing this object as sender and
 * empty arguments, and returns an awaitable task.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class AsyncNotifier : EventSourceBaseTwo
    {
        #region Events

        public event ChangedHandler Notified;

        #endregion Events

        #region Methods

        public async Task NotifyAsync()
        {
            await EventDispatcher.RaiseAsync(Notified, this, EventArgs.Empty);
        }

        #endregion Methods
    }
}
