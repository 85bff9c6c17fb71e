/*
 * Declares trial and license-error dialogs, each returning a nullable bool result.
 */
using Eltador.License.Dto;

namespace Eltador.License
{
    public interface ILicensingWindowFactory
    {
        bool? ShowTrialDialog();

        bool? ShowLicenseErrorDialog(LicenseError error);
    }
}
