using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.License.Client
{
    /// <summary>
    /// Client of the licence server. Every operation is a POST of its request to "v1/{operation}" under the licence
    /// endpoint, where the operation is the request's type name without "Request" (e.g. "v1/StartSession"); the
    /// endpoint is read on every call, so the endpoint selection applies at once. A reply with an error status throws
    /// <see cref="HttpRequestException"/>: only a successful reply (signed, when the provider checks signatures) is read.
    /// </summary>
    public class LicenseClient : ApiClient, ILicenseClient
    {
        private const string RequestSuffix = "Request";

        private readonly IHttpProvider _httpProvider;

        public LicenseClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
            : base(httpProvider, endpoint, "v1")
        {
            _httpProvider = httpProvider;
        }

        public Task<GetLicenseDataResponse> GetLicenseDataAsync(GetLicenseDataRequest request)
            => SendAsync<GetLicenseDataRequest, GetLicenseDataResponse>(request);

        public Task<StartSessionResponse> StartSessionAsync(StartSessionRequest request)
            => SendAsync<StartSessionRequest, StartSessionResponse>(request);

        public Task<ContinueSessionResponse> ContinueSessionAsync(ContinueSessionRequest request)
            => SendAsync<ContinueSessionRequest, ContinueSessionResponse>(request);

        public Task<EndSessionResponse> EndSessionAsync(EndSessionRequest request)
            => SendAsync<EndSessionRequest, EndSessionResponse>(request);

        public Task<ActivateFixedLicenseResponse> ActivateFixedLicenseAsync(ActivateFixedLicenseRequest request)
            => SendAsync<ActivateFixedLicenseRequest, ActivateFixedLicenseResponse>(request);

        public Task<DeactivateFixedLicenseResponse> DeactivateFixedLicenseAsync(DeactivateFixedLicenseRequest request)
            => SendAsync<DeactivateFixedLicenseRequest, DeactivateFixedLicenseResponse>(request);

        public Task<ConvertCryptoLicenseKeyResponse> ConvertCryptoLicenseKeyAsync(ConvertCryptoLicenseKeyRequest request)
            => SendAsync<ConvertCryptoLicenseKeyRequest, ConvertCryptoLicenseKeyResponse>(request);

        /// <summary>
        /// Asks the server for its state as text ("v1/Ping", no body); the connection test takes "OK" for success.
        /// </summary>
        public async Task<string> PingAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, ToAbsoluteUri("Ping"));
            using (var response = await _httpProvider.SendAsync(request, cancellationToken, timeout).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task<TResponse> SendAsync<TRequest, TResponse>(TRequest request)
        {
            var operation = typeof(TRequest).Name;
            operation = operation.Substring(0, operation.Length - RequestSuffix.Length);
            using (var response = await PostAsync(request, operation).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await FromHttpContentAsync<TResponse>(response.Content).ConfigureAwait(false);
            }
        }
    }
}
