/*
 * Looks up latitude and longitude for an IP address through a web service and maps the JSON reply
 * to a result. The parameterless overload passes an empty address, which drops the ip parameter
 * and leaves the address for the service to determine.
 */
using System.Net.Http;
using Eltador.Network;
using Newtonsoft.Json.Linq;

namespace Eltador.SiteContext.ModelLocation;

public class IPGeoloactionClient
{
    private const string TrialApiKey = "YOUR_IPGEOLOCATION_API_KEY";

    private readonly Uri _baseApiUri = new(OutsideServices.GetAddress("https://api.ipgeolocation.io/"));
    private readonly IHttpProvider _httpProvider;

    public IPGeoloactionClient(IHttpProvider httpProvider)
    {
        _httpProvider = httpProvider;
    }

    public Task<IPGeolocationResult> GetGeolocationFromIpAsync(CancellationToken cancellationToken = default)
    {
        return GetGeolocationFromIpAsync(string.Empty, cancellationToken);
    }
    
    public async Task<IPGeolocationResult> GetGeolocationFromIpAsync(string ipAddress, CancellationToken cancellationToken = default)
    {
        // A null or empty address omits the parameter entirely rather than sending an empty value.
        var ipParam = !string.IsNullOrEmpty(ipAddress) ? $"&ip={ipAddress}" : string.Empty;
        // Only latitude and longitude are requested in the fields list.
        var requestUri = new Uri(_baseApiUri, $"ipgeo?apiKey={TrialApiKey}&fields=latitude,longitude{ipParam}");
        using var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
        using var response = await _httpProvider.SendAsync(
                request,
                cancellationToken)
            .ConfigureAwait(false);
        var jsonNode = JToken.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));

        return jsonNode.ToObject<IPGeolocationResult>()!;
    }
}
