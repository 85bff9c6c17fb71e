// Stands in for glTFLoader.Schema.MeshPrimitive of the glTF2Loader package (not served here): a primitive of a mesh: attribute accessors, indices, material and topology.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class MeshPrimitive : GltfProperty
    {
        [JsonProperty("attributes")]
        public Dictionary<string, int> Attributes { get; set; }

        [JsonProperty("indices")]
        public int? Indices { get; set; }

        [JsonProperty("material")]
        public int? Material { get; set; }

        /// <summary>
        /// Triangles unless the document says otherwise, as the glTF 2.0 specification defines.
        /// </summary>
        [JsonProperty("mode")]
        public ModeEnum Mode { get; set; } = ModeEnum.TRIANGLES;

        public enum ModeEnum
        {
            POINTS = 0,
            LINES = 1,
            LINE_LOOP = 2,
            LINE_STRIP = 3,
            TRIANGLES = 4,
            TRIANGLE_STRIP = 5,
            TRIANGLE_FAN = 6,
        }
    }
}
