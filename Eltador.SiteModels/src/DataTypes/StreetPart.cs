using System;
using GeoAPI.Geometries;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Eltador.SiteModels.DataTypes
{
    /// <summary>
    /// Represents a part of a street for a pedestrian path or road.
    /// </summary>
    [Serializable]
    public class StreetPart
    {
        /// <summary>
        /// Gets the geometry of this street part.
        /// </summary>
        [JsonProperty("geometry")]
        [JsonConverter(typeof(GeometryConverter))]
        public IGeometry? Geometry { get; set; }

        /// <summary>
        /// Gets the surface type for this street part.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SurfaceType SurfaceType { get; set; }

        /// <summary>
        /// Gets the highway type for this street part.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public HighwayType StreetType { get; set; }

        /// <summary>
        /// Gets the width of this street part.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets a value indicating whether this street part is filled as an area.
        /// </summary>
        public bool IsArea => Geometry is not ILineal;
    }
}
