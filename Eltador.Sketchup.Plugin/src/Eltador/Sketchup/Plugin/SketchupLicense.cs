/*
 * Holds the current license state, raises LicenseStateChanged synchronously whenever it is
 * replaced, and forwards requests to open the store or the user area as asynchronous events.
 */
using Eltador.Cad;
using System;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace Eltador.Sketchup.Plugin
{
	[UsedImplicitly]
	public class SketchupLicense : ICadLicense
	{
		/// <summary>
		/// Starts as a default state until ConfigureLicenseState is called.
		/// </summary>
		public LicenseState LicenseState { get; private set; } = new LicenseState();

		public void ConfigureLicenseState(LicenseState licenseState)
		{
			LicenseState = licenseState;

			LicenseStateChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler<AsyncEventArgs> OpenEltadorStoreRequested;

		public event EventHandler LicenseStateChanged;

		public event EventHandler<AsyncEventArgs> OpenUserAreaRequested;

		public async Task RequestOpenEltadorStoreAsync()
		{
			await OpenEltadorStoreRequested.InvokeAsync(this, new AsyncEventArgs());
		}

		public async Task RequestOpenUserAreaAsync()
		{
			await OpenUserAreaRequested.InvokeAsync(this, new AsyncEventArgs());
		}
	}
}
