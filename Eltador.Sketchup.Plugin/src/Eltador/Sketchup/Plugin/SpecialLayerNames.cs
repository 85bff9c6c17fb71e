namespace Eltador.Sketchup.Plugin;
/// <summary>
/// Provides a collection of special layer names that are used throughout the application.
/// </summary>
public static class SpecialLayerNames
{
    /// <summary>
    /// Gets the name of the terrain layer.
    /// </summary>
    public const string GeoLocationTerrain = "Location Terrain";

    /// <summary>
    /// Gets the name of the snapshot layer.
    /// </summary>
    public const string GeoLocationSnapshot = "Location Snapshot";
}
