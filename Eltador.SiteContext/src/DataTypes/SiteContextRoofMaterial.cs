using JetBrains.Annotations;
using Newtonsoft.Json;
using SkiaSharp;
using System;

namespace Eltador.SiteContext.DataTypes
{
    [Serializable]
    [PublicAPI]
    public record SiteContextRoofMaterial : SiteContextMaterial
    {
        /// <summary>
        /// MaterialType returns this constant, so changing it changes the type name every roof
        /// material reports and any JSON already written with it.
        /// </summary>
        public const string MaterialTypeString = "SiteModelRoofMaterial";

        public override string MaterialType => MaterialTypeString;

        /// <summary>
        /// The material type of this roof
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public RoofMaterialType RoofMaterialType { get; init; }


        /// <summary>
        /// The primary color of this roof, in RGBA format.
        /// </summary>
        [JsonConverter(typeof(SKColorConverter))]
        public SKColor? RoofColor { get; init; }
    }
}
