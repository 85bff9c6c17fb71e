/*
 * Converts a document's earth anchor into a geo location in radians, and its ground plane into an
 * elevation in meters.
 */
using Eltador.Cad;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;

namespace Eltador.Rhino.Plugin.SiteLocations;

public static class SiteLocationConverter
{
    public static GeoLocation? ConvertToGeoLocation(EarthAnchorPoint earthAnchorPoint)
    {
        // Without a set earth location there is no geo location.
        if (!earthAnchorPoint.EarthLocationIsSet())
            return null;

        return new GeoLocation
        {
            Latitude  = RhinoMath.ToRadians(earthAnchorPoint.EarthBasepointLatitude),
            Longitude = RhinoMath.ToRadians(earthAnchorPoint.EarthBasepointLongitude),
            NorthAngle = RhinoCalculator.GetAngleToYAxisInBaseplane(earthAnchorPoint.ModelNorth),
        };
    }

    /// <summary>
    /// Retrieves the elevation in meters
    /// </summary>
    public static double GetElevation(BoundingBox boundingBox, GroundPlane groundPlane, UnitSystem modelUnit)
    {
        // A missing or auto-altitude ground plane gives zero elevation.
        if (groundPlane is null || groundPlane.AutoAltitude)
            return 0;

        double conversionFactor = RhinoMath.UnitScale(modelUnit, UnitSystem.Meters);
        if (!boundingBox.IsValid)
            return conversionFactor * -groundPlane.Altitude;

        // Elevation is the distance from the ground plane to the bottom of the bounding box: with
        // Min.Z 5 and altitude 2 in meters it gives 3. An invalid box measures from zero instead.
        return conversionFactor * (boundingBox.Min.Z - groundPlane.Altitude);
    }
}
