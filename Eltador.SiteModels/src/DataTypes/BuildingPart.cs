/*
 * Describes one part of a building for JSON storage: its outline geometry, wall and roof heights,
 * materials, optional colours and roof shape. The outline is stored as WKT text through
 * GeometryConverter, and the enums are stored by name rather than number.
 */
using System;
using System.Windows.Media;
using GeoAPI.Geometries;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.SiteModels.DataTypes
{
  [Serializable]
  public class BuildingPart {
    public BuildingPart() { }

    [JsonConverter(typeof(GeometryConverter))]
    [JsonProperty("silhouette")]
    public IGeometry Silhouette { get; set; }
    public double WallMinimumHeight {get;set;}
    public double WallHeight { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public WallMaterialType WallMaterialType { get; set; }
    public Color? WallColor { get; set; }

    public double RoofHeight { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public RoofMaterialType RoofMaterialType { get; set; }
    public Color? RoofColor { get; set; }
    [JsonConverter(typeof(StringEnumConverter))]
    public RoofShape RoofShape { get; set; }
  }
}
