/*
 * One piece of a street: its geometry, surface, highway classification and width in meters.
 * Geometry is read and written through GeometryConverter under the JSON name "geometry".
 */
using NetTopologySuite.Geometries;
using Newtonsoft.Json;
using System;

namespace Eltador.SiteContext.DataTypes
{
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility",
        Justification = "We want that Json.NET can naively serialize our properties")]
    [JetBrains.Annotations.PublicAPI]
    public class StreetPart
    {
        /// <summary>
        /// Anything that is not lineal counts as an area: a LineString gives false, while a
        /// Polygon, or even a Point, gives true.
        /// </summary>
        public bool IsArea => !(Geometry is ILineal);

        /// <summary>
        /// Detailed geometric information of a street being described, either a line or a polygon
        /// </summary>
        [JsonProperty("geometry")]
        [JsonConverter(typeof(GeometryConverter))]
        public required Geometry Geometry { get; init; }

        /// <summary>
        /// Written as the enum member's name, such as "Asphalt", rather than its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SurfaceType SurfaceType { get; init; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public HighwayType StreetType { get; init; }

        /// <summary>
        /// In meters
        /// </summary>
        public double Width { get; init; }
    }
}
