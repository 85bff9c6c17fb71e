/*
 * Posts a caller-supplied form-encoded payload to a URI taken from settings. The Authorization
 * value depends on which endpoint type is configured. The request goes through
 * HttpRequests.PostAsync with the injected transport and a null timeout argument, and a
 * non-success status surfaces as an exception.
 */
using Eltador.Endpoints;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
    public class PayloadSender : INotificationSender
    {
        private readonly HttpTransport transport;
        private readonly IAppSettings settings;

        public PayloadSender(HttpTransport transport, IAppSettings settings)
        {
            this.transport = transport;
            this.settings = settings;
        }

        /// <summary>
        /// Only Live, Staging and Test have entries, and Staging and Test share one value. Any
        /// other endpoint makes AuthorizationHeader throw KeyNotFoundException.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<EndpointType, String> AuthorizationByEndpoint =
            new System.Collections.Generic.Dictionary<EndpointType, String>
            {
                [EndpointType.Live] = @"https://auth-ca.cloud.eltador3d.com/connect/token",
                [EndpointType.Staging] = @"https://auth-ca.stage.eltador3d.com/connect/token",
                [EndpointType.Test] = @"https://auth-ca.stage.eltador3d.com/connect/token",
            };

        private System.Uri RequestUri
        {
            get
            {
                return settings.SettingValueThirteen.Uri;
            }
        }

        private string AuthorizationHeader
        {
            get
            {
                return AuthorizationByEndpoint[settings.Endpoint];
            }
        }

        public async Task SendNotification(String payload, CancellationToken cancellationToken = default(CancellationToken))
        {
            StringContent content = new StringContent(payload, Encoding.UTF8, @"application/x-www-form-urlencoded");
            content.Headers.Add(@"Authorization", AuthorizationHeader);

            using (HttpResponseMessage response = await HttpRequests.PostAsync(transport, RequestUri, content, cancellationToken, default(TimeSpan?)).ConfigureAwait(false))
            {
                // Throws HttpRequestException for any non-2xx status, so the method completes
                // normally only on success; the using block disposes the response either way.
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
