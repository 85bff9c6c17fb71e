/*
 * RefreshAsync raises the Refreshed event through ChangeNotifier.RaiseSequentialAsync and awaits
 * it, so its task ends only when that helper finishes.
 */
#region using

using System;
using System.Threading.Tasks;

#endregion

namespace MaterialConversion
{
    public class RefreshNotifier : Dialog
    {
        public event ChangeHandler Refreshed;

        public async Task RefreshAsync()
        {
            await ChangeNotifier.RaiseSequentialAsync(Refreshed, this, EventArgs.Empty);
        }
    }
}
