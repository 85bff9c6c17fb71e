/*
 * Wraps three calls to a remote license service: exchanging a login and password for an access
 * token, listing the license keys tied to that token, and checking whether the token is still
 * accepted. Each method builds its request against an endpoint resolved from the configured base
 * URI and sends it through the shared transport. Failures are mapped to LicenseServiceException
 * carrying an HTTP status. The token from AuthenticateAsync is the one the other two methods put
 * in their Authorization header, so authentication comes first.
 */
using Eltador.Core;
using Eltador.WebServices.Adapters.Core;
using Eltador.WebServices.Core;
using Eltador.WebServices.DTOs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
    public class LicenseApiClient : ApiClientBase2
    {
        private readonly HttpTransport transport;
        private readonly ClientSettings settings;

        public LicenseApiClient(HttpTransport transport, ClientSettings settings)
        {
            this.transport = transport;
            this.settings = settings;
        }

        /// <summary>
        /// Each access builds a fresh Uri by resolving a relative path against settings.Uri, so a
        /// base without a trailing slash has its last path segment replaced rather than extended.
        /// </summary>
        private Uri AuthenticationUri => new Uri(this.settings.Uri, StringTable.GetString(512));
        private Uri AssociationsUri => new Uri(this.settings.Uri, StringTable.GetString(539));
        private Uri ValidationUri => new Uri(this.settings.Uri, StringTable.GetString(576));

        public async Task<string> AuthenticateAsync(string login, string password, CancellationToken cancellationToken = default(CancellationToken))
        {
            HttpResponseMessage responseMessage;

            try
            {
                responseMessage = await HttpRequests.PostAsync(this.transport, this.AuthenticationUri, new CredentialPair<string, string>(login, password), cancellationToken, null).ConfigureAwait(false);
            }
            catch (HttpRequestException exception)
            {
                // A network-level failure has no response status, so it is reported as
                // ServiceUnavailable.
                throw new LicenseServiceException(exception, HttpStatusCode.ServiceUnavailable);
            }

            // A rejected login, meaning any non-success status, yields null instead of throwing.
            // Only a successful body is parsed, and only its Token is returned.
            return !responseMessage.IsSuccessStatusCode ? null : JsonConvert.DeserializeObject<LoginResponse>(await ContentReader.ReadAsStringAsync(responseMessage.Content, cancellationToken).ConfigureAwait(false)).Token;
        }

        public async Task<string[]> GetAssociatedLicenseKeysAsync(string accessToken)
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, this.AssociationsUri)
            {
                Headers = {
                    Authorization = new AuthenticationHeaderValue(StringTable.GetString(5917), accessToken),
                    Accept = { new MediaTypeWithQualityHeaderValue(StringTable.GetString(5930)) }
                }
            };

            HttpResponseMessage responseMessage;

            try
            {
                responseMessage = await this.transport.SendAsync(requestMessage, default(CancellationToken), null).ConfigureAwait(false);
            }
            catch (HttpRequestException exception)
            {
                throw new LicenseServiceException(exception, HttpStatusCode.ServiceUnavailable);
            }

            try
            {
                responseMessage.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException exception)
            {
                // A response that arrived but was not successful keeps its own status code in the
                // exception, unlike the send failure above.
                throw new LicenseServiceException(exception, responseMessage.StatusCode);
            }

            // Keys are taken from each entry, nulls are dropped and duplicates are removed with
            // case-sensitive ordinal comparison, so entries with keys A, null, A, B give [A, B].
            return JsonConvert.DeserializeObject<LicensesResponse>(await responseMessage.Content.ReadAsStringAsync().ConfigureAwait(false)).Select(item => item.Key).Where(item => item != null).Distinct().ToArray();
        }

        public async Task<bool> IsValidAsync(string accessToken)
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, this.ValidationUri)
            {
                Headers = {
                    Authorization = new AuthenticationHeaderValue(StringTable.GetString(5917), accessToken),
                    Accept = { new MediaTypeWithQualityHeaderValue(StringTable.GetString(5930)) }
                }
            };

            HttpResponseMessage responseMessage = await this.transport.SendAsync(requestMessage, default(CancellationToken), null).ConfigureAwait(false);

            // A 401 means the token is no longer accepted and is reported as false rather than as
            // an error. Other non-success statuses throw, and a transport exception while sending
            // is not caught in this method.
            if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                return false;

            try
            {
                responseMessage.EnsureSuccessStatusCode();
            }
            catch (HttpRequestException exception)
            {
                throw new LicenseServiceException(exception, responseMessage.StatusCode);
            }

            return true;
        }

        [Serializable]
        private class LoginResponse
        {
            public LoginResponse()
            {
            }

            public string Token { get; set; }
            public bool HasAccount { get; set; }
        }

        [Serializable]
        private class LicensesResponse : List<License>
        {
            public LicensesResponse()
            {
            }
        }

        [Serializable]
        private class License
        {
            public License()
            {
            }

            public string Id { get; set; }
            public string Key { get; set; }
        }
    }
}
