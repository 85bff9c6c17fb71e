/*
 * Raises Changed asynchronously, passing this instance and empty event arguments to
 * ChangeNotifier.InvokeAsync.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
	public class AsyncNotifier : UploadService
	{
		public event ChangeHandler Changed;

		public async Task RaiseAsync()
		{
			await ChangeNotifier.InvokeAsync(Changed, this, EventArgs.Empty);
		}
	}
}
