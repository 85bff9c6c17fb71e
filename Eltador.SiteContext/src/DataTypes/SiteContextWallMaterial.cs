using JetBrains.Annotations;
using Newtonsoft.Json;
using SkiaSharp;
using System;

namespace Eltador.SiteContext.DataTypes
{
    [Serializable]
    [PublicAPI]
    public record SiteContextWallMaterial : SiteContextMaterial
    {
        /// <summary>
        /// MaterialType returns this constant, so changing it changes the type name every wall
        /// material reports and any JSON already written with it.
        /// </summary>
        public const string MaterialTypeString = "SiteModelWallMaterial";

        public override string MaterialType => MaterialTypeString;

        /// <summary>
        /// The material type of the wall
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public WallMaterialType WallMaterialType { get; init; }

        /// <summary>
        /// The primary color of the wall.
        /// </summary>
        [JsonConverter(typeof(SKColorConverter))]
        public SKColor? WallColor { get; init; }
    }
}
