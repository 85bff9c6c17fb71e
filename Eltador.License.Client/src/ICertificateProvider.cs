/*
 * Declares one synchronous call that returns an X509Certificate2 used for signing.
 */
namespace Eltador.License.Utils
{
    public interface ICertificateProvider
    {
        System.Security.Cryptography.X509Certificates.X509Certificate2 GetSigningCertificate();
    }
}
