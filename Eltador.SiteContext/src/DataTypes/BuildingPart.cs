using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Eltador.SiteContext.DataTypes;

/// <summary>
/// Contains all building descriptions that belong to a building.
/// </summary>
[Serializable]
public class BuildingPart
{
    /// <summary>
    /// Silhouette (footprint) of the building.
    /// </summary>
    [JsonProperty("silhouette")]
    [JsonConverter(typeof(GeometryConverter))]
    public Geometry Silhouette { get; init; }

    /// <summary>
    /// Gets wall minimum height value.
    /// </summary>
    /// <value>Minimum height in meters.</value>
    public double WallMinimumHeight { get; init; }

    /// <summary>
    /// Gets wall height value.
    /// </summary>
    /// <value>Height in meters.</value>
    public double WallHeight { get; init; }

    /// <summary>
    /// Gets wall material type value.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public WallMaterialType WallMaterialType { get; init; }

    /// <summary>
    /// Gets wall material color value.
    /// </summary>
    [JsonConverter(typeof(SKColorConverter))]
    public SkiaSharp.SKColor? WallColor { get; init; }

    /// <summary>
    /// Gets roof height value.
    /// </summary>
    /// <value>Height in meters.</value>
    public double RoofHeight { get; init; }

    /// <summary>
    /// Gets roof material type value.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public RoofMaterialType RoofMaterialType { get; init; }

    /// <summary>
    /// Gets roof material color value.
    /// </summary>
    [JsonConverter(typeof(SKColorConverter))]
    public SkiaSharp.SKColor? RoofColor { get; init; }

    /// <summary>
    /// Gets roof shape name value.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public RoofShape RoofShape { get; init; }
}
