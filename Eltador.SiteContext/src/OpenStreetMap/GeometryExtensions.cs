using NetTopologySuite.Geometries;

namespace Eltador.SiteContext.OpenStreetMap
{
    public static class GeometryExtensions
    {
        /// <summary>
        /// Tests if geometry completly contains other.
        /// Firstly itersection is computer and then area percentage of other compared to math of intersection is computed.
        /// This function also tests for if geometry contains other in a traditional way.
        /// </summary>
        public static bool NearlyContains(this Geometry geometry, Geometry other, double minimumAreaOverlapFactor = 0.99)
        {
            // The cheap disjoint test and the exact containment test run first, so the
            // intersection is computed only for partial overlaps.
            if (!geometry.Intersects(other))
            {
                return false;
            }

            if (geometry.Contains(other))
            {
                return true;
            }

            var intersectedPolygon = geometry.Intersection(other);

            // For example, with the default factor, an other geometry of area 100 counts only when
            // more than 99 of it lies inside.
            return intersectedPolygon.Area > minimumAreaOverlapFactor * other.Area;
        }
    }
}
