using Eltador.SiteContext.Geocoding;

namespace Eltador.SiteContext
{
    /// <summary>
    /// Data used for fetching map data from api.
    /// </summary>
    public class MapImportConfiguration
    {
        /// <summary>
        /// Extended selection bounding box.
        /// </summary>
        public BoundingBox BoundingBox { get; init; }

        /// <summary>
        /// Geometries selected for including in delivered data.
        /// </summary>
        public GeometrySelections GeometrySelection { get; init; }

        /// <summary>
        /// Center point.
        /// </summary>
        public GeocodingPoint Location { get; init; }
    }
}
