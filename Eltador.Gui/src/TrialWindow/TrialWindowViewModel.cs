/*
 * Holds the text and state that TrialWindow shows. The message is computed once in the
 * constructor, and SetupForLicenseError replaces it later. ActivateLicenseKeyAsync sets IsBusy and
 * ErrorMessage around the licence call. CanContinue is not stored: it reads the licence on every
 * access, so each setter or method that can change its inputs raises its change notification by
 * hand.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Eltador.License;
using Eltador.License.Dto;

namespace Eltador.Gui.TrialWindow
{
    /// <summary>
    /// The licence window: it shows what the selected licence reports (the trial's days left, an
    /// expired trial or a licence error) and takes a new licence key. Continuing is offered only
    /// while the licence itself reports a valid licence or trial; a key counts only when the
    /// licence accepts it.
    /// </summary>
    public class TrialWindowViewModel : ViewModelBase
    {
        private readonly IEltadorLicense _license;

        private bool _isOnlyLicenseKeyInput;
        private bool _isEnteringLicenseKey;
        private bool _isBusy;
        private string _licenseKey;
        private string _message;
        private string _errorMessage;

        public TrialWindowViewModel(IEltadorLicense license)
        {
            _license = license;
            // Computed once, so the number of days left does not count down while the window stays
            // open.
            _message = GetTrialMessage();
        }

        public string Title => Localization.Licensing.LicenseWindow_Title;

        /// <summary>
        /// Only the key entry is offered (no continuing).
        /// </summary>
        public bool IsOnlyLicenseKeyInput
        {
            get => _isOnlyLicenseKeyInput;
            set
            {
                // The CanContinue notification is raised only when the value actually changed.
                if (SetProperty(ref _isOnlyLicenseKeyInput, value))
                {
                    RaisePropertyChanged(nameof(CanContinue));
                }
            }
        }

        public bool IsEnteringLicenseKey
        {
            get => _isEnteringLicenseKey;
            set => SetProperty(ref _isEnteringLicenseKey, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetProperty(ref _isBusy, value);
        }

        public string LicenseKey
        {
            get => _licenseKey;
            set => SetProperty(ref _licenseKey, value);
        }

        public string Message
        {
            get => _message;
            private set => SetProperty(ref _message, value);
        }

        /// <summary>
        /// Why the last key was not accepted; null when there is nothing to report.
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        /// <summary>
        /// Evaluated against the licence on every read; bindings see a new value only when its
        /// change is raised.
        /// </summary>
        public bool CanContinue => !IsOnlyLicenseKeyInput && (_license.IsValid() || _license.IsTrialValid());

        public void SetupForLicenseError(LicenseError error)
        {
            Message = GetErrorMessage(error);
            // The licence state may have changed with the error, so bindings read CanContinue
            // again.
            RaisePropertyChanged(nameof(CanContinue));
        }

        /// <summary>
        /// Hands the entered key to the licence; true when the licence accepted it.
        /// </summary>
        public async Task<bool> ActivateLicenseKeyAsync()
        {
            // An empty or whitespace-only key is reported as an invalid key without calling the
            // licence, and IsBusy is never set.
            if (string.IsNullOrWhiteSpace(LicenseKey))
            {
                ErrorMessage = GetErrorMessage(LicenseError.InvalidKey);
                return false;
            }

            IsBusy = true;
            // Clears the previous error before the attempt, so a stale message does not stay while
            // the call runs.
            ErrorMessage = null;
            try
            {
                // Trim removes surrounding whitespace, such as a trailing newline in a pasted key.
                LicenseError error = await _license.SetNewLicenseKeyAsync(LicenseKey.Trim());
                if (error == LicenseError.NoError)
                {
                    return true;
                }
                ErrorMessage = GetErrorMessage(error);
                return false;
            }
            catch (Exception e) when (!(e is OutOfMemoryException))
            {
                // Every failure except running out of memory becomes the generic unexpected-error
                // message; the exception itself is not kept.
                ErrorMessage = GetErrorMessage(LicenseError.UnexpectedError);
                return false;
            }
            finally
            {
                // Runs after success too, so an accepted key immediately re-evaluates CanContinue.
                IsBusy = false;
                RaisePropertyChanged(nameof(CanContinue));
            }
        }

        private string GetTrialMessage()
        {
            if (_license.IsTrialValid())
            {
                // A partial day counts as a whole day: 1.2 days left gives 2. A past expiration
                // gives a negative span, which Max clamps to 0.
                int daysLeft = Math.Max(0, (int)Math.Ceiling((_license.SelectedLicense.LicenseData.ExpirationDateUtc - DateTime.UtcNow).TotalDays));
                return daysLeft.ToString(CultureInfo.CurrentCulture) + " " + Localization.Licensing.LicenseWindow_TrialDaysLeft_Suffix;
            }
            // A licence that is neither a valid nor an expired trial gets a null message.
            return _license.IsTrialExpired() ? Localization.Licensing.LicenseWindow_TrialExpired_Body : null;
        }

        private string GetErrorMessage(LicenseError error)
        {
            switch (error)
            {
                case LicenseError.NoError:
                    // NoError falls back to the trial message, which can be null.
                    return GetTrialMessage();
                case LicenseError.NoSeatLeft:
                    return Localization.Licensing.LicenseWindow_NoFreeSeat_Error;
                case LicenseError.Expired:
                    // The expiry wording depends on whether the licence is a trial.
                    return _license.IsTrial() ? Localization.Licensing.LicenseWindow_TrialExpired_Body : Localization.Licensing.LicenseWindow_Chaos_LicenseSessionExpired_Error;
                case LicenseError.Revoked:
                case LicenseError.InvalidKey:
                case LicenseError.FingerprintError:
                    return Localization.Licensing.LicenseWindow_Chaos_InvalidLicense_Error;
                case LicenseError.ServiceIsUnavailable:
                case LicenseError.GracePeriod:
                    return Localization.Licensing.LicenseWindow_Chaos_NoLicenseServer_Error;
                default:
                    // Every other error, including UnexpectedError, gets the generic activation
                    // message.
                    return Localization.Licensing.Licensing_Activate_Error_Body;
            }
        }
    }
}
