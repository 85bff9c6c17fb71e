/*
 * Coordinates and address from the IP lookup reply, mapped by JSON names; coordinates are
 * decimals, as in GeocodingPoint.
 */
using Newtonsoft.Json;

namespace Eltador.SiteContext.ModelLocation;

public class IPGeolocationResult
{
    [JsonProperty("ip")]
    public string IPAddress { get; init; }

    [JsonProperty("latitude")]
    public decimal Latitude { get; init; }

    [JsonProperty("longitude")]
    public decimal Longitude { get; init; }
}
