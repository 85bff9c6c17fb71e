using Eltador.License;
using Eltador.License.Dto;
using Eltador.Localization;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Eltador.Gui.Settings.Account
{
	using Licensing = Eltador.Localization.Licensing;

	/// <summary>A view model which represents a single license.</summary>
	public class LicenseViewModel : ObservableObject
	{
		private readonly IEltadorLicense _licenseManager;
		private LicenseInfo _licenseInfo;
		private bool _isActive;

		/// <summary>The license information represented by this view model.</summary>
		public LicenseInfo LicenseInfo { get => this._licenseInfo; private set => this.SetProperty(ref this._licenseInfo, value); }

		/// <summary>The name under which this license is known to the user.</summary>
		public string Name { get; }

		/// <summary>Indicates whether the license is a fixed seat license.</summary>
		public bool IsFixedSeat => this.LicenseInfo.LicenseData.Type == LicenseType.Fixed;

		/// <summary>Indicates whether the license is a client-side license.</summary>
		public bool IsClientSide => this.LicenseInfo.LicenseData.Type is LicenseType.GracePeriod or LicenseType.Offline;

		/// <summary>Indicates whether this license is currently occupied by us (only for fixed seat licenses).</summary>
		public bool IsActive
		{
			get => this._isActive;
			private set
			{
				// Both capabilities depend on IsActive, so they are raised only when it really
				// changes.
				if (this.SetProperty(ref this._isActive, value))
				{
					this.RaisePropertyChanged(nameof(this.CanActivate));
					this.RaisePropertyChanged(nameof(this.CanDeactivate));
				}
			}
		}

		/// <summary>Indicates whether the license is suppressed/disabled (remembered from the last session).</summary>
		public bool IsSuppressed { get; }

		/// <summary>Indicates if the license is an educational license.</summary>
		public bool IsEducational { get; }

		/// <summary>Indicates if the license is a promo license.</summary>
		private bool IsPromo { get; }

		/// <summary>Indicates if the license is a user key, stored on this PC.</summary>
		private bool IsLocalUserKey => this.LicenseInfo.LicenseKeyStorageLocation == LicenseKeyStorageLocation.LocalCurrentUser;

		/// <summary>Indicates whether this license can be activated.</summary>
		public bool CanActivate => this.IsFixedSeat && !this.IsPromo && !this.IsActive;

		/// <summary>Indicates whether this license can be deactivated.</summary>
		public bool CanDeactivate => this.IsFixedSeat && !this.IsPromo && this.IsActive && this.IsLocalUserKey;

		/// <summary>Indicates whether this license can be removed or released.</summary>
		public bool CanRemove => this.IsLocalUserKey && this.IsClientSide == false;

		public LicenseViewModel(IEltadorLicense licenseManager, LicenseInfo licenseInfo, string name, bool isSuppressed)
		{
			this._licenseManager = licenseManager;
			this.LicenseInfo = licenseInfo;
			this.Name = name;
			this.IsSuppressed = isSuppressed;

			this.IsPromo = licenseInfo.LicenseData.Flags.HasFlag(LicenseFlags.Promo);
			this.IsEducational = licenseInfo.LicenseData.Flags.HasFlag(LicenseFlags.Educational);

			this.UpdateIsActive();

			// A weak handler keeps the long-lived license manager from holding every view model
			// alive.
			WeakEventManager<IEltadorLicense, EventArgs>.AddHandler(this._licenseManager, nameof(IEltadorLicense.SelectedLicenseChanged), this.OnSelectedLicenseChanged);
		}

		private void UpdateIsActive()
		{
			if (this.IsFixedSeat)
			{
				// Promo fixed-seat licenses always count as active, whether or not they occupy a
				// seat.
				this.IsActive = this.IsPromo || this.LicenseInfo.LicenseStatus.OccupiesSeat;
			}
			else
			{
				this.IsActive = this.LicenseInfo.LicenseStatus.OccupiesSeat;
			}
		}

		private void OnSelectedLicenseChanged(object sender, EventArgs e)
		{
			// Only the view model for the selected key takes the new info; the others keep what
			// they were built with.
			if (this._licenseManager.SelectedLicense.LicenseKey == this.LicenseInfo.LicenseKey)
			{
				this.LicenseInfo = this._licenseManager.SelectedLicense;
				this.UpdateIsActive();
			}
		}

		/// <summary>Activates this license.</summary>
		/// <remarks>This operation is only supported on fixed seat licenses.</remarks>
		/// <exception cref="InvalidOperationException">This operation is not supported on this license.</exception>
		/// <exception cref="LicenseErrorException">A errors occurred during the activation process, which can be either user or server caused.</exception>
		/// <returns>A <see cref="Task"/> which completes when the operation is done.</returns>
		public async Task ActivateAsync()
		{
			// Checks run before any server call, so unsupported licenses fail with
			// InvalidOperationException, not a license error.
			this.ValidateActivationOperation();

			var error = await this._licenseManager.ActivateAsync(this.LicenseInfo);

			if (error != LicenseError.NoError)
			{
				throw new LicenseErrorException(error);
			}
		}

		/// <summary>Deactivates this license.</summary>
		/// <remarks>This operation is only supported on fixed seat licenses.</remarks>
		/// <exception cref="InvalidOperationException">This operation is not supported on this license.</exception>
		/// <exception cref="LicenseErrorException">A errors occurred during the deactivation process, which can be either user or server caused.</exception>
		/// <returns>A <see cref="Task"/> which completes when the operation is done.</returns>
		public async Task DeactivateAsync()
		{
			this.ValidateActivationOperation();

			if (!this.IsLocalUserKey)
			{
				throw new InvalidOperationException("Only local user keys can be deactivated.");
			}

			var error = await this._licenseManager.DeactivateAsync(this.LicenseInfo);

			if (error != LicenseError.NoError)
			{
				var exception = new LicenseErrorException(error);
				// Deactivation errors get a single friendly text whatever the error code was.
				exception.SetUserFriendlyMessage(Licensing.Licensing_Deactivate_Error_Body);
				throw exception;
			}
		}

		private void ValidateActivationOperation()
		{
			if (!this.IsFixedSeat)
			{
				throw new InvalidOperationException("Only fixed seat licenses can be manually activated or deactivated.");
			}

			if (this.IsPromo)
			{
				throw new InvalidOperationException("Promo licenses cannot be activated or deactivated.");
			}
		}

		/// <summary>Removes this license from the list of local license folders.</summary>
		/// <remarks>This operation is only supported on user keys/license folders on disk.</remarks>
		/// <exception cref="InvalidOperationException">This operation is not supported on this license.</exception>
		/// <returns>A <see cref="Task"/> which completes when the operation is done.</returns>
		public async Task RemoveAsync()
		{
			if (!this.IsLocalUserKey)
			{
				throw new InvalidOperationException("Only local user keys can be removed.");
			}

			try
			{
				await this._licenseManager.RemoveAsync(this.LicenseInfo);
			}
			catch (Exception exception)
			{
				// The original exception is rethrown unchanged except for the friendly message,
				// keeping its type and stack.
				exception.SetUserFriendlyMessage(Licensing.Licensing_Remove_Error_Body);
				throw;
			}
		}
	}
}
