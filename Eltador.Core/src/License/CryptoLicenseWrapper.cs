using Eltador.Network;
using LogicNP.CryptoLicensing;

namespace Eltador.License
{
    /// <summary>
    /// The licence of the older licensing library (CryptoLicensing). That library is not served, so no key of it is
    /// stored, read or validated here: there is no stored key, the machine is not activated, and an older key is only
    /// told from a current one by its form (a current key is a JWT: three parts joined by dots), for the licence server
    /// to convert or refuse.
    /// </summary>
    public class CryptoLicenseWrapper : ICryptoLicenseWrapper
    {
        /// <summary>
        /// No key of the older library is stored on this machine.
        /// </summary>
        public string GetLicenseKey()
        {
            return null;
        }

        public bool IsCurrentMachineActivated()
        {
            return false;
        }

        public bool IsCryptoLicenseKey(string licenseKey)
        {
            return !string.IsNullOrEmpty(licenseKey) && licenseKey.Split('.').Length != 3;
        }

        /// <summary>
        /// Whether a key is an evaluation key is signed into the older key itself, which nothing here reads.
        /// </summary>
        public bool IsEvaluationLicenseKey(string licenseKey)
        {
            return false;
        }

        public CryptoLicense CreateLicense(ILogger logger, IWebProxyProvider proxyProvider)
        {
            return new CryptoLicense();
        }
    }
}
