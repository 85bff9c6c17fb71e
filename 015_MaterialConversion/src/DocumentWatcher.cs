/*
 * Raises the Changed event through ChangeNotifier so callers can await notification of
 * subscribers, passing empty event arguments.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class DocumentWatcher : AppSettings
    {
        public event ChangeHandler Changed;

        public async Task RaiseChangedAsync()
        {
            await ChangeNotifier.InvokeAsync(this.Changed, this, EventArgs.Empty);
        }
    }
}
