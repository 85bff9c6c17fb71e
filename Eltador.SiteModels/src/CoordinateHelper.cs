/*
 * Moves a point a given distance in meters along a compass azimuth on the WGS84 ellipsoid; vectors
 * hold longitude as x and latitude as y.
 */
using GeographicLib;
using GlmSharp;

namespace Eltador.SiteModels
{
  public static class CoordinateHelper
  {
    public const double AzimuthNorth = 0;
    public const double AzimuthEast = 90;
    public const double AzimuthSouth = 180;
    public const double AzimuthWest = 270;

    public static dvec2 ProjectCoordinate(dvec2 origin, double azimuth, double distance)
    {
      var result = Geodesic.WGS84.Direct(origin.y, origin.x, azimuth, distance);
      return new dvec2(result.lon2, result.lat2);
    }
  }
}
