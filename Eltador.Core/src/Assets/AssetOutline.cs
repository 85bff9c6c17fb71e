using System;
using Eltador.Json.Converter;
using GlmSharp;
using Newtonsoft.Json;

namespace Eltador.Assets
{
    /// <summary>
    ///     Definition of an outline of a 3d thumbnail.
    /// </summary>
    [Serializable]
    public class AssetOutline
    {
        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="AssetOutline" /> class.
        /// </summary>
        public AssetOutline()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets or sets the positions.
        /// </summary>
        [JsonProperty(ItemConverterType = typeof(vec3Converter))]
        public vec3[] Points { get; set; }

        /// <summary>
        ///     Gets or sets the triangle vertices.
        /// </summary>
        public int[] TriangleIndices { get; set; }

        #endregion

        /// <summary>
        ///     The same outline as the file format writes it (placement definitions carry that form).
        /// </summary>
        public static implicit operator AssetOutline(Eltador.FileFormats.AssetOutline outline)
        {
            return outline == null ? null : new AssetOutline { Points = outline.Points, TriangleIndices = outline.TriangleIndices };
        }
    }
}
