/*
 * Builds the license text for one component entry by joining its own BaseText with the shared text
 * for its License kind.
 */
using Eltador.Localization;

namespace Eltador.Gui.AboutBox.LicenseAcknowledgement
{
    public class LicenseAcknowledgementComponentEntryViewModel
    {
        public string Name { get; set; }

        public string BaseText { get; set; }
        
        public ComponentLicenseType License { get; set; }

        public string LicenseText
        {
            get
            {
                if (this.License == ComponentLicenseType.PROPRIETARY)
                {
                    return this.BaseText;
                }
                else
                {
                    string licenseText = ComponentLicenseTexts.LicenseTextMap[this.License];

                    return string.IsNullOrEmpty(this.BaseText) ? licenseText : this.BaseText + "\r\n\r\n" + licenseText;
                }
            }
        }
    }
}
