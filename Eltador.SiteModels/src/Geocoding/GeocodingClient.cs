using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Support;

namespace Eltador.SiteModels.Geocoding {
  /// <summary>
  /// Class with methods to query a geocoding API.
  /// </summary>
  public class GeocodingClient: IGeocodingClient {
    private readonly HttpDataProvider _httpProvider;
    private const string _thunderForestApiKey = "YOUR_API_KEY";
    private readonly Uri _thunderforestUri = new Uri(StringTable.ReadStringAt(1860));


    /// <summary>
    /// Initializes a new instance of the <see cref="GeocodingClient"/> class. 
    /// </summary>
    /// <param name="httpProvider">HTTP provider used to communicate with the Geocoding API</param>
    public GeocodingClient(HttpDataProvider httpProvider) => _httpProvider = httpProvider;

    /// <summary>
    /// Queries the geocoding API with a location name to search and returns 
    /// matching results.
    /// </summary>
    /// <param name="query">Text to search, location name of an address</param>
    /// <param name="requestedResponseLanguage">Requested culture/language
    /// of the returned information.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Search results</returns>
    public Task<GeocodingResult[]> GetLocationDataAsync(string query, System.Globalization.CultureInfo requestedResponseLanguage, CancellationToken cancellationToken = default(CancellationToken)) => GetLocationDataAsyncInt<GeocodingResult[]>(StringTable.ReadStringAt(1725) + Uri.EscapeDataString(query) + StringTable.ReadStringAt(1744), requestedResponseLanguage, cancellationToken);

    /// <summary>
    /// Queries the geocoding API with a point representing a location and returns 
    /// its name and other information.
    /// </summary>
    /// <param name="point">Point which represents a location.</param>
    /// <param name="requestedResponseLanguage">Requested culture/language
    /// of the returned information.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Geocoding result with location information</returns>
    public Task<GeocodingResult> GetLocationDataAsync(GeocodingPoint point, System.Globalization.CultureInfo requestedResponseLanguage, CancellationToken cancellationToken = default(CancellationToken)) => GetLocationDataAsyncInt<GeocodingResult>(FormatInvariant(StringTable.ReadStringAt(1779), point.Latitude, point.Longitude), requestedResponseLanguage, cancellationToken);

    private async Task<T> GetLocationDataAsyncInt<T>(string url, System.Globalization.CultureInfo requestedResponseLanguage, CancellationToken cancellationToken) {
      // The request path is resolved against the base URI, so a leading slash in the path replaces
      // the base URI's own path.
      using (var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_thunderforestUri, StringTable.ReadStringAt(4614) + url + StringTable.ReadStringAt(4681)))) {
          request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(StringTable.ReadStringAt(4710)));
          // The user's culture goes first so it is preferred; Name is empty for the invariant
          // culture, which ParseAdd may reject.
          request.Headers.AcceptLanguage.ParseAdd(requestedResponseLanguage.Name);
          // Added after the user's language so the service has a fallback language when it cannot
          // answer in the first one.
          request.Headers.AcceptLanguage.ParseAdd(StringTable.ReadStringAt(4743));
          // The HTTP status is not checked, so an error body is read and parsed the same way as a
          // success body.
          using (HttpResponseMessage response = await _httpProvider.SendAsync(request, cancellationToken).ConfigureAwait(false)) {
            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The body is parsed as JSON and mapped onto T, so the search overload expects a JSON
            // array and the point overload a single object; a mismatched shape makes ToObject
            // throw.
            return JToken.Parse(json).ToObject<T>();
          }
      }
    }

    /// <summary>
    /// Invariant culture keeps the decimal separator a period, so a latitude of 51.5 is never
    /// written as "51,5" under a culture such as de-DE, which would break the query.
    /// </summary>
    private static string FormatInvariant(string format, params object[] args) => string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
  }
} 
