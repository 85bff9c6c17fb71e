/*
 * Tells whether one geometry contains another or covers almost all of it.
 */
using GeoAPI.Geometries;

namespace Eltador.SiteModels.OpenStreetMap
{
  public static class GeometryExtensions
  {
    public static bool NearlyContains(this IGeometry geometry, IGeometry other)
    {
      if (!geometry.Intersects(other))
      {
        return false;
      }

      if (geometry.Contains(other))
      {
        return true;
      }

      // For a partial overlap, a shared area above 99% of the other's area still counts, so an
      // area of 100 needs more than 99 in common.
      return geometry.Intersection(other).Area > 0.99 * other.Area;
    }
  }
}
