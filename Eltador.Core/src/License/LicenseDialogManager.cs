/*
 * Decides which license dialog to show and turns any dialog outcome other than a true result into
 * LicenseDialogQuitException. Each dialog opens inside an AllowModalDialog scope that is disposed
 * when the dialog returns.
 */
using Eltador.Gui;
using Eltador.License.Dto;

namespace Eltador.License
{
    public class LicenseDialogManager
    {
        private readonly ILicensingWindowFactory _licenseWindowFactory;
        private readonly IModalDialogManager _modalDialogManager;

        public LicenseDialogManager(ILicensingWindowFactory licenseWindowFactory, IModalDialogManager modalDialogManager)
        {
            _licenseWindowFactory = licenseWindowFactory;
            _modalDialogManager = modalDialogManager;
        }

        public void ShowLicenseDialog(LicenseType licenseType, LicenseError licenseError, bool isPromo)
        {
            // A non-promo license with any error gets the error dialog; otherwise only Trial
            // licenses get the trial dialog, and every other type shows nothing. So a promo
            // license with an error and a non-Trial type shows no dialog.
            if (licenseError != LicenseError.NoError && !isPromo)
            {
                ShowLicenseErrorDialog(licenseError);
            }
            else
            {
                if (licenseType == LicenseType.Trial)
                {
                    ShowTrialDialog();
                }
            }
        }

        private void ShowLicenseErrorDialog(LicenseError licenseError)
        {
            using (_modalDialogManager.AllowModalDialog())
            {
                ProcessDialogResult(_licenseWindowFactory.ShowLicenseErrorDialog(licenseError));
            }
        }

        private void ShowTrialDialog()
        {
            using (_modalDialogManager.AllowModalDialog())
            {
                ProcessDialogResult(_licenseWindowFactory.ShowTrialDialog());
            }
        }

        private static void ProcessDialogResult(bool? dialogResult)
        {
            // False and null both count as quitting.
            if (dialogResult != true)
            {
                throw new LicenseDialogQuitException();
            }
        }
    }
}
