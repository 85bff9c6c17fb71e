using Eltador.License.Dto;

namespace Eltador.License.Client
{
    public class ConvertCryptoLicenseKeyResponse
    {
        public LicenseError LicenseError { get; set; }

        /// <summary>
        /// The replacing key; null when the conversion was refused.
        /// </summary>
        public string LicenseKey { get; set; }
    }
}
