/*
 * Holds the inputs of a map import: the area box, the geometry selection and a location.
 */
using Eltador.SiteModels.Geocoding;

namespace Eltador.SiteModels
{
  public class MapImportConfiguration
  {
    public BoundingBox BoundingBox { get; set; }

    public GeometrySelections GeometrySelection { get; set; }

    public GeocodingPoint Location { get; set; }
  }
}
