using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Eltador.License.Utils
{
    /// <summary>
    /// Reads the RSA public key that verifies licence keys and signed replies.
    /// </summary>
    public static class PemKeyReader
    {
        /// <summary>
        /// The certificate's RSA public key; throws when the certificate holds no RSA key.
        /// </summary>
        public static RSA ReadPublicKey(X509Certificate2 certificate)
        {
            return certificate.GetRSAPublicKey() ?? throw new CryptographicException("The certificate holds no RSA public key.");
        }
    }
}
