/*
 * Serializable outline mesh of points and triangle indices; each array goes to JSON through
 * Base64ToObjectConverter.
 */
using GlmSharp;
using Newtonsoft.Json;
using System;

namespace Eltador.FileFormats
{
    [Serializable]
    public class AssetOutline
    {
        [JsonConverter(typeof(Base64ToObjectConverter))]
        public required vec3[] Points { get; set; }

        [JsonConverter(typeof(Base64ToObjectConverter))]
        public required int[] TriangleIndices { get; set; }
    }
}
