/*
 * Stores the current license state and raises a synchronous event each time it is replaced.
 * RaiseActivatedAsync raises a separate Activated event through ChangeNotifier.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion
{
	public class LicenseNotifier : LicenseNotifierBase
	{
		public LicenseState CurrentLicenseState { get; internal set; } = new LicenseState();

		public event EventHandler<LicenseState> LicenseStateChanged;

		public void SetLicenseState(LicenseState licenseState)
		{
			// The new state is stored even when no one is subscribed.
			this.CurrentLicenseState = licenseState;
			// Copying the handler to a local keeps a concurrent unsubscribe from nulling it
			// between the check and the call.
			var handler = this.LicenseStateChanged;
			if (handler == null)
			{
				return;
			}
			else
			{
				handler(this, licenseState);
			}
		}

		public event ChangeHandler Activated;

		public async Task RaiseActivatedAsync()
		{
			await ChangeNotifier.InvokeAsync(this.Activated, this, EventArgs.Empty);
		}
	}
}
