using System.Threading.Tasks;
using Eltador.License.Dto;

namespace Eltador.License
{
    /// <summary>
    /// Replaces a key of the older licensing library by the licence server's current key for it; every other key is
    /// kept as it is. The conversion is the server's: this class makes no key.
    /// </summary>
    public class CryptoLicenseKeyConverter
    {
        private readonly ICryptoLicenseWrapper _cryptoLicenseWrapper;
        private readonly LicenseClientWrapper _licenseClientWrapper;

        public CryptoLicenseKeyConverter(ICryptoLicenseWrapper cryptoLicenseWrapper, LicenseClientWrapper licenseClientWrapper)
        {
            _cryptoLicenseWrapper = cryptoLicenseWrapper;
            _licenseClientWrapper = licenseClientWrapper;
        }

        /// <summary>
        /// An empty key (no licence, trial) and a current key come back unchanged with no error; an older key comes back
        /// as the server converted it, or with the server's error (and no key) when it refused.
        /// </summary>
        public async Task<(LicenseError licenseStatus, string licenseKey)> CheckAndUpdateAsync(string licenseKey)
        {
            if (string.IsNullOrEmpty(licenseKey) || !_cryptoLicenseWrapper.IsCryptoLicenseKey(licenseKey))
            {
                return (LicenseError.NoError, licenseKey);
            }

            return await _licenseClientWrapper.ConvertCryptoLicenseKeyAsync(licenseKey);
        }
    }
}
