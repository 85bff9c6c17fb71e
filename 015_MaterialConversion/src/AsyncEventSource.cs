/*
 * Keeps a ChangeHandler event whose subscribe and unsubscribe work without locks. NotifyAsync
 * raises it through ChangeNotifier.InvokeAsync, with this object as sender and empty arguments.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
	public class AsyncEventSource : AsyncEventSourceBase
	{
		private ChangeHandler notified;

        public event ChangeHandler Notified
        {
            add
            {
                var source = this.notified;
                ChangeHandler source2;
                // Retries until no other thread has changed the field between reading it and
                // swapping in the combined delegate. CompareExchange returns the value it found,
                // which equals source2 only when the swap succeeded.
                do
                {
                    source2 = source;
                    ChangeHandler value2 = (ChangeHandler)Delegate.Combine(source2, value);
                    source = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.notified, value2, source2);
                }
                while (source != source2);
            }
            remove
            {
                var source = this.notified;
                ChangeHandler source2;
                // Same retry loop as add, but it removes the handler instead.
                do
                {
                    source2 = source;
                    ChangeHandler value2 = (ChangeHandler)Delegate.Remove(source2, value);
                    source = System.Threading.Interlocked.CompareExchange<ChangeHandler>(ref this.notified, value2, source2);
                }
                while (source != source2);
            }
        }

		public async Task NotifyAsync()
		{
			// Passes whatever delegate the field holds now, which is null while nothing is
			// subscribed.
			await ChangeNotifier.InvokeAsync(this.notified, this, EventArgs.Empty);
		}
	}
}
