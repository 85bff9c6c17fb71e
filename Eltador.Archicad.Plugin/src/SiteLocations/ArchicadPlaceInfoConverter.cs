using Eltador.Archicad.ArchicadApi;
using Eltador.Cad;

namespace Eltador.Archicad.Plugin.SiteLocations;

/// <summary>
/// Converts the host's project location (longitude and latitude in degrees, north in radians) to
/// the geographic location of the CAD contract, which holds radians throughout.
/// </summary>
public static class ArchicadPlaceInfoConverter
{
    public static GeoLocation ConvertToGeoLocation(API_PlaceInfo placeInfo) => new()
    {
        Longitude = Calculator.DegreeToRadian(placeInfo.longitude),
        Latitude = Calculator.DegreeToRadian(placeInfo.latitude),
        NorthAngle = placeInfo.north
    };
}
