/*
 * A street material record that carries a fixed type string and a surface type written by enum
 * name.
 */
using System;

namespace Eltador.SiteContext.DataTypes
{
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Minor Code Smell", "S3604:\"private set\" property accessor modifier should not match accessibility",
        Justification = "Those define the default and the values are set in the inheriting instances")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S1104:Fields should not have public accessibility",
        Justification = "We want that Json.NET can naively serialize our properties")]
    [JetBrains.Annotations.PublicAPI]
    public record SiteContextStreetMaterial : SiteContextMaterial
    {
        /// <summary>
        /// MaterialType returns this constant, which tells street materials apart from the roof and
        /// wall SiteContextMaterial records, since each has its own string.
        /// </summary>
        public const string MaterialTypeString = "SiteModelStreetMaterial";

        /// <summary>
        /// Read-only and fixed per type, so this record has no way to report a different material
        /// type.
        /// </summary>
        public override string MaterialType => MaterialTypeString;

        /// <summary>
        /// Defines the type of surface / texture the street material is supposed to have.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SurfaceType SurfaceType { get; init; }
    }
}
