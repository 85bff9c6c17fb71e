/*
 * Wraps CryptoLicensing behind key retrieval, a machine activation check, two key classification
 * checks, and creation of a CryptoLicense from a logger and a proxy provider.
 */
using Eltador.Network;

using LogicNP.CryptoLicensing;

namespace Eltador.License
{
    public interface ICryptoLicenseWrapper
    {
        string GetLicenseKey();

        bool IsCurrentMachineActivated();

        bool IsCryptoLicenseKey(string licenseKey);

        bool IsEvaluationLicenseKey(string licenseKey);

        CryptoLicense CreateLicense(ILogger logger, IWebProxyProvider proxyProvider);
    }
}
