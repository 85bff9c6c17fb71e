using System;
using Eltador.Account.Authentication;
using Eltador.License;

namespace Eltador.UploadsMigration
{
    /// <summary>
    /// What the uploads migration needs to know of the user: whether they are signed in to their account and
    /// whether their licence lets them move uploads into it. Raises PropertyChanged for all three when the sign-in
    /// or the selected licence changes.
    /// </summary>
    public class UserAccountStateProvider : ObservableObject
    {
        private readonly IAuthenticationManager _authenticationManager;
        private readonly IEltadorLicense _license;

        public UserAccountStateProvider(IAuthenticationManager authenticationManager, IEltadorLicense license)
        {
            _authenticationManager = authenticationManager;
            _license = license;
            _authenticationManager.AuthenticationStatusChanged += _ => RaiseAllChanged();
            _license.SelectedLicenseChanged += (_, _) => RaiseAllChanged();
        }

        public bool UserIsLoggedIn => _authenticationManager.AuthenticationStatus == AuthenticationStatus.AUTHENTICATED;

        /// <summary>
        /// Uploads made under a valid licence can be moved into the account.
        /// </summary>
        public bool LicenseSupportsUploadsMigration => _license.SelectedLicense != null && _license.IsValid();

        /// <summary>
        /// The licence data tells trials apart only; other licences are <see cref="MigrationLicenseType.Undefined"/>.
        /// </summary>
        public MigrationLicenseType MigrationLicenseType =>
            _license.SelectedLicense != null && _license.IsTrial() ? MigrationLicenseType.Trial : MigrationLicenseType.Undefined;

        private void RaiseAllChanged()
        {
            RaisePropertyChanged(nameof(UserIsLoggedIn));
            RaisePropertyChanged(nameof(LicenseSupportsUploadsMigration));
            RaisePropertyChanged(nameof(MigrationLicenseType));
        }
    }
}
