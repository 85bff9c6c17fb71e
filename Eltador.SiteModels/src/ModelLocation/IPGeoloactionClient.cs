using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Support;

namespace Eltador.SiteModels.ModelLocation
{
    /// <summary>
    /// Client for the IP geolocation lookup service. Each request is a GET carrying the key and
    /// optional address in the query string, and the JSON body is mapped onto IPGeolocationResult.
    /// </summary>
    public class IPGeoloactionClient
    {
        private const string ApiKey = "YOUR_API_KEY";

        private readonly Uri _requestUri = new Uri("https://api.ipgeolocation.io/ipgeo");
        private readonly HttpDataProvider _httpProvider;

        static IPGeoloactionClient()
        {
            // OR-ing the flag adds TLS 1.2 to the process-wide protocol set without dropping
            // protocols already enabled. Running it in the static constructor applies it once,
            // before any request from this class.
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Creates a new client for interacting with the geocoding API.
        /// </summary>
        public IPGeoloactionClient(HttpDataProvider httpProvider)
        {
            _httpProvider = httpProvider;
        }

        /// <summary>
        /// Requests geographic coordinates associated with the current user's IP address.
        /// </summary>
        /// <param name="cancellationToken">A token with which to cancel the task.</param>
        /// <returns>The geographic coordinates of the user, based on their IP address, as determined by the
        /// IPGeoLocation service.</returns>
        public Task<IPGeolocationResult> GetGeolocationFromIpAsync(CancellationToken cancellationToken = default)
        {
            // An empty address omits the ip parameter, so the service resolves the caller's own
            // public address.
            return GetGeolocationFromIpAsync(string.Empty, cancellationToken);
        }

        /// <summary>
        /// Requests geographic coordinates from a specific IP address.
        /// </summary>
        /// <param name="ipAddress">The IP address whose coordinates will be reported.</param>
        /// <param name="cancellationToken">A token with which to cancel the task.</param>
        /// <returns>  The geographic coordinates of the address specified. </returns>
        public async Task<IPGeolocationResult> GetGeolocationFromIpAsync(string ipAddress,
            CancellationToken cancellationToken = default)
        {
            // The address is appended unencoded, so it must already be valid in a query string.
            // Null and empty both fall back to the caller's address.
            string ipAddressRequestComponent = !string.IsNullOrEmpty(ipAddress) ? "&ip=" + ipAddress : string.Empty;
            // The relative part starts with "?", so only the query of the base URI is replaced and
            // the /ipgeo path is kept.
            var requestUri = new Uri(_requestUri, $"?apiKey={ApiKey}{ipAddressRequestComponent}");

            using (var message = new HttpRequestMessage(HttpMethod.Get, requestUri))
            using (var response = await _httpProvider.SendAsync(message, cancellationToken).ConfigureAwait(false))
            {
                string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                // The status code is not checked before parsing, so an error body goes through the
                // same mapping and its missing fields keep their defaults.
                return JToken.Parse(content).ToObject<IPGeolocationResult>();
            }
        }
    }

    /// <summary>
    /// Only the address and coordinates are mapped. Any other JSON fields are ignored on
    /// deserialization.
    /// </summary>
    public class IPGeolocationResult
    {
        [JsonProperty("ip")]
        public string IPAddress { get; set; }

        [JsonProperty("latitude")]
        public decimal Latitude { get; set; }

        [JsonProperty("longitude")]
        public decimal Longitude { get; set; }
    }
}
