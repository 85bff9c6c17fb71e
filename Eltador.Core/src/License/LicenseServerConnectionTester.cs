/*
 * Checks whether the license server can be reached with given proxy settings. A new proxy
 * provider, HTTP provider and license client are built per call, a ping with a 4-second timeout is
 * sent, and the reply or exception is turned into a ConnectionTestResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Eltador.EltadorSettings;
using Eltador.ExtensionMethods;
using Eltador.License.Client;
using Eltador.Network;

namespace Eltador.License
{
    public class LicenseServerConnectionTester : ILicenseServerConnectionTester
    {
        private readonly ILogger _logger;
        private readonly IWebServiceEndpoint _webServiceEndpoint;

        public LicenseServerConnectionTester(IWebServiceEndpoint webServiceEndpoint, ILogger logger)
        {
            _webServiceEndpoint = webServiceEndpoint;
            _logger = logger;
        }

        public async Task<ConnectionTestResult> PingWithProxyAsync(WebProxySettings proxySettings, CancellationToken cancellationToken = default)
        {
            try
            {
                var webProxyProvider = new WebProxyProvider(new WebProxySettingsWrapper(proxySettings));
                var licenseClient = new LicenseClient(new HttpProvider(webProxyProvider), _webServiceEndpoint);

                string ping = await licenseClient.PingAsync(TimeSpan.FromSeconds(4), cancellationToken);
                _logger.LogInformation($"Proxy check returned '{ping}'");
                // Only the exact reply "OK" counts as success; any other reply becomes an error
                // result with the reply as its message.
                return new ConnectionTestResult(ping == "OK" ? ConnectionTestState.Ok : ConnectionTestState.Error, ping);
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as an error result carrying the full exception
                // message instead of being thrown.
                _logger.LogException(ex);
                return new ConnectionTestResult(ConnectionTestState.Error, ex.GetFullMessage());
            }
        }

        /// <summary>
        /// Wrapper because we need the source but it is impossible to create an instance form this interface
        /// </summary>
        private class WebProxySettingsWrapper : XmlProjectSettings
        {
            /// <summary>
            /// Only WebProxySettings is set; the base settings object is given null arguments.
            /// </summary>
            public WebProxySettingsWrapper(WebProxySettings webProxySettings) : base(null, null)
            {
                WebProxySettings = webProxySettings;
            }
        }
    }
}
