using System.Threading;
using System.Threading.Tasks;

namespace Eltador.License
{
    /// <summary>
    /// Provides the means to test the connection against the license server of the current product instance.
    /// </summary>
    public interface ILicenseServerConnectionTester
    {
        /// <summary>
        /// cancellationToken defaults to none, so the ping can only be cancelled if the caller
        /// passes a token.
        /// </summary>
        Task<ConnectionTestResult> PingWithProxyAsync(
            WebProxySettings proxySettings, 
            CancellationToken cancellationToken = default
        );
    }
}
