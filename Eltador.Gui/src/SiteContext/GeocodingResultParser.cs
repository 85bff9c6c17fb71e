/*
 * Builds a short place label from a geocoding address, or reports failure when the address is null
 * or has no place name. The label is the postcode and the place name, or the place name alone.
 */
using System.Linq;
using Eltador.SiteContext.Geocoding;

namespace Eltador.Gui.SiteContext
{
    public static class GeocodingResultParser
    {
        public static bool TryGetCityData(GeocodingAddress address, out string cityData)
        {
            cityData = null;
            if (address == null)
            {
                return false;
            }

            // The array order sets priority: City wins over Town, and Town over Village. Null and
            // empty entries are skipped, so an address with only a Village still yields a label.
            var city = new[]
                       {
                           address.City,
                           address.Town,
                           address.Village
                       }.FirstOrDefault(x => !string.IsNullOrEmpty(x));

            if (string.IsNullOrEmpty(city))
            {
                cityData = null;
                return false;
            }

            // Example: postcode "1234" with city "Springfield" gives "1234 Springfield". An empty
            // or null postcode gives "Springfield".
            var postalCode = !string.IsNullOrEmpty(address.Postcode) ? $"{address.Postcode} {city}" : city ?? "";

            cityData = postalCode;
            return true;
        }
    }
}
