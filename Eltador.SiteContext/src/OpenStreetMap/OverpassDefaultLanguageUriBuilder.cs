/*
 * Builds an Overpass query that finds administrative relations enclosing the stored point and
 * tagged default_language, returning only their tags; the invariant culture formats coordinates
 * with dots.
 */
using System.Globalization;
using Eltador.SiteContext.Geocoding;

namespace Eltador.SiteContext.OpenStreetMap;

public class OverpassDefaultLanguageUriBuilder : OverpassUriBuilderBase
{
  private GeocodingPoint _location;

  public OverpassDefaultLanguageUriBuilder(GeocodingPoint location)
  {
    _location = location;
  }

  protected override string GetOverpassQuery()
  {
    string latitude = _location.Latitude.ToString(CultureInfo.InvariantCulture);
    string longitude = _location.Longitude.ToString(CultureInfo.InvariantCulture);
    return $"is_in({latitude}, {longitude});relation(pivot)[default_language][admin_level];out tags;";
  }
}
