/*
 * Raises its StatusChanged event asynchronously through EventDispatcher, with itself as sender and
 * empty arguments, so callers can await the dispatch.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class AsyncEventRaiser : EventSourceBase
    {
        #region Events

        public event ChangedHandler StatusChanged;

        #endregion Events

        #region Methods

        public async Task RaiseAsync()
        {
            await EventDispatcher.RaiseAsync(StatusChanged, this, EventArgs.Empty);
        }

        #endregion Methods
    }
}
