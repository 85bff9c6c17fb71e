/*
 * Turns a center point and a size into a latitude/longitude box, and yields its four corners
 * rotated about the box center by an azimuth in degrees. The constructor projects half the width
 * and half the height along the four cardinal azimuths on the WGS84 ellipsoid. GetPolygonNodes
 * converts each unrotated corner into an east/north offset from Center, rotates that offset, and
 * projects it back out from Center at the same distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Eltador.SiteModels.Geocoding;
using GlmSharp;
using Support;

namespace Eltador.SiteModels
{
  public struct BoundingBox
  {
    public BoundingBox(GeocodingPoint areaCenter, Size areaSize, double degreesRotation) : this()
    {
      var center = new dvec2(areaCenter.Longitude, areaCenter.Latitude);
      var halfWidth = areaSize.Width / 2;
      var halfHeight = areaSize.Height / 2;
      // Only the latitude of the north and south projections and only the longitude of the east
      // and west projections are kept as edges.
      Top = CoordinateHelper.ProjectCoordinate(center, CoordinateHelper.AzimuthNorth, halfHeight).y;
      Bottom = CoordinateHelper.ProjectCoordinate(center, CoordinateHelper.AzimuthSouth, halfHeight).y;
      Left = CoordinateHelper.ProjectCoordinate(center, CoordinateHelper.AzimuthWest, halfWidth).x;
      Right = CoordinateHelper.ProjectCoordinate(center, CoordinateHelper.AzimuthEast, halfWidth).x;
      Azimuth = degreesRotation;
    }

    public double Top { get; set; }

    public double Bottom { get; set; }

    public double Left { get; set; }

    public double Right { get; set; }

    public double Azimuth { get; set; }

    public dvec2 Center => new dvec2((Left + Right) / 2, (Top + Bottom) / 2.0);

    public IList<dvec2> GetPolygonNodes()
    {
      return GetUnbendNodes()
        .Select(RotateNode)
        .ToList();
    }

    private IList<dvec2> GetUnbendNodes()
    {
      return new List<dvec2>
      {
        new dvec2(Left, Bottom),
        new dvec2(Left, Top),
        new dvec2(Right, Top),
        new dvec2(Right, Bottom)
      };
    }

    private dvec2 RotateNode(dvec2 point)
    {
      // The corner is passed as latitude (y) and then longitude (x), which is the parameter order
      // of GeographicToRelativePosition.
      var relativePosition = CoordinateConverter.GeographicToRelativePosition(Center,
        point.y,
        point.x
      );
      // ToRadians negates the azimuth before rotating, and CorrectAzimuth turns the rotated
      // vector's angle into degrees as 3π/2 minus that angle.
      var azimuth = CorrectAzimuth(glm.Angle(glm.Rotated(relativePosition.xy, ToRadians(Azimuth))));
      return CoordinateHelper.ProjectCoordinate(Center, azimuth, relativePosition.Length);
    }

    private static double ToRadians(double angle) => -AngleConversion.ToRadians(angle);

    private static double CorrectAzimuth(double angle) => AngleConversion.ToDegrees(Math.PI * 3.0 / 2.0 - angle);

    /// <summary>
    /// Every edge moves by the same amount in degree units, and the azimuth is kept, so Top 10 and
    /// Bottom 9 extended by 0.5 become 10.5 and 8.5.
    /// </summary>
    public BoundingBox Extend(double extend) => new BoundingBox
    {
      Top = Top + extend,
      Bottom = Bottom - extend,
      Left = Left - extend,
      Right = Right + extend,
      Azimuth = Azimuth
    };
  }
}
