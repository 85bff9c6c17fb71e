using Eltador.Cad;
using Eltador.Cad.Views;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export;

/// <summary>
/// Extract all Shadow Settings and Info of the Model.
/// </summary>
public interface ISketchupShadowInfoParser
{
    /// <summary>
    /// Interface.ParseSunPosition
    /// </summary>
    /// <param name="shadowInfo">shadowInfo</param>
    /// <returns>Returns the current Sun Position</returns>
    PlaceAndTimeSunPosition ParseSunPosition(IShadowInfo shadowInfo);

    /// <summary>
    /// Interface.ParseGeoLocation
    /// </summary>
    /// <param name="shadowInfo">shadowInfo</param>
    GeoLocation ParseGeoLocation(IShadowInfo shadowInfo);
}
