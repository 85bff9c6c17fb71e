/*
 * Builds an Overpass query listing the areas that contain one point, for example 52.5 and 13.4
 * giving "[out:json];is_in(52.5,13.4);out;"; the base class wraps it into a request URI.
 */
using System.Globalization;
using Eltador.SiteModels.Geocoding;

namespace Eltador.SiteModels.OpenStreetMap
{
    public class OverpassDefaultLanguageUriBuilder : OverpassUriBuilderBase
    {
        private readonly GeocodingPoint _location;

        public OverpassDefaultLanguageUriBuilder(GeocodingPoint location)
        {
            _location = location;
        }

        protected override string GetOverpassQuery()
        {
            // Invariant culture keeps a dot decimal separator, so the comma between latitude and
            // longitude stays unambiguous.
            string latitude = _location.Latitude.ToString(CultureInfo.InvariantCulture);
            string longitude = _location.Longitude.ToString(CultureInfo.InvariantCulture);

            return "[out:json];is_in(" 
                   + latitude + ","
                   + longitude + ");out;";
        }
    }
}
