/*
 * Queries a geocoding web service, either forward by a free-text query or in reverse by a point,
 * and turns the JSON reply into result objects. Both public methods build a relative path and pass
 * it to one request helper, which adds the key prefix, the JSON format parameter and the language
 * headers.
 */
using System.Globalization;
using System.Net.Http.Headers;
using Eltador.Network;
using Newtonsoft.Json.Linq;

namespace Eltador.SiteContext.Geocoding
{
    public class GeocodingClient : IGeocodingClient
    {
        private readonly Uri _baseApiUri = new(OutsideServices.GetAddress("https://geocoding.geofabrik.de/"));
        private readonly IHttpProvider _httpProvider;

        private const string ApiKey = "YOUR_GEOCODING_API_KEY";

        public GeocodingClient(IHttpProvider httpProvider)
        {
            _httpProvider = httpProvider;
        }

        public Task<GeocodingResult[]> GetLocationDataAsync(string query, CultureInfo requestedResponseLanguage,
            CancellationToken cancellationToken = default)
        {
            // The query is escaped so spaces, ampersands and other reserved characters stay inside
            // the q parameter.
            return SendJsonRequestAsync<GeocodingResult[]>($"search?q={Uri.EscapeDataString(query)}&addressdetails=1",
                requestedResponseLanguage, cancellationToken);
        }

        public Task<GeocodingResult> GetLocationDataAsync(GeocodingPoint point, CultureInfo requestedResponseLanguage,
            CancellationToken cancellationToken = default)
        {
            // Invariant formatting keeps a dot as the decimal separator, so 52.5 is never written
            // as 52,5 under a culture that uses commas.
            return SendJsonRequestAsync<GeocodingResult>(
                FormatInvariant("reverse?lat={0}&lon={1}&addressdetails=1", point.Latitude, point.Longitude),
                requestedResponseLanguage, cancellationToken);
        }

        private async Task<T> SendJsonRequestAsync<T>(string apiPath, CultureInfo requestedResponseLanguage,
            CancellationToken cancellationToken)
        {
            using var request =
                new HttpRequestMessage(HttpMethod.Get, new Uri(_baseApiUri, $"{ApiKey}/{apiPath}&format=jsonv2"));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Headers.AcceptLanguage.ParseAdd(requestedResponseLanguage.Name);
            // English is added after the requested language as a second choice.
            request.Headers.AcceptLanguage.ParseAdd("en");

            using var response = await _httpProvider.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var jsonNode = JToken.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

            return jsonNode.ToObject<T>()!;
        }

        private static string FormatInvariant(string baseString, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, baseString, args);
        }
    }
}
