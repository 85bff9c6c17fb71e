/*
 * Pairs a geographic point with the postal address resolved for it.
 */
using Eltador.SiteContext.Geocoding;

namespace Eltador.SiteContext
{
    public class GeoLocationAddress
    {
        public GeocodingPoint GeoLocation { get; init; }

        public GeocodingAddress Address { get; init; }
    }
}
