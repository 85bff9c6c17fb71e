/*
 * Converts a geographic point into signed east and north distances in meters from an origin, using
 * two WGS84 inverse solutions: one along the origin's latitude and one along its longitude.
 */
using System;
using GeographicLib;
using GlmSharp;
using Support;

namespace Eltador.SiteModels
{
  public static class CoordinateConverter
  {
    public static dvec3 GeographicToRelativePosition(dvec2 origin, double latitude, double longitude, double elevation = 0.0)
    {
      var geographicLibResult = Geodesic.WGS84.Inverse(origin.y, origin.x, origin.y, longitude);
      // The sine of the azimuth is negative toward the west, so western points get a negative x.
      var xDistance = Math.Sign(Math.Sin(AngleConversion.ToRadians(geographicLibResult.azi1))) * geographicLibResult.s12;

      var latitudeResult = Geodesic.WGS84.Inverse(origin.y, origin.x, latitude, origin.x);
      // The cosine of the azimuth is negative toward the south, so southern points get a negative
      // y.
      var yDistance = Math.Sign(Math.Cos(AngleConversion.ToRadians(latitudeResult.azi1))) * latitudeResult.s12;

      return new dvec3(xDistance, yDistance, elevation);
    }
  }
}
