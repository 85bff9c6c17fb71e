using System.Security.Cryptography;

namespace Eltador.License.Utils
{
    /// <summary>
    /// Verifies an RSA signature over data.
    /// </summary>
    public static class RsaVerifier
    {
        /// <summary>
        /// A null padding means PKCS #1 v1.5. A signature of the wrong length is refused (false), not thrown.
        /// </summary>
        public static bool VerifyData(RSA rsa, byte[] data, byte[] signature, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
        {
            return rsa.VerifyData(data, signature, hashAlgorithm, padding ?? RSASignaturePadding.Pkcs1);
        }
    }
}
