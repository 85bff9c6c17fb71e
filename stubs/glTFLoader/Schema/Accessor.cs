// Stands in for glTFLoader.Schema.Accessor of the glTF2Loader package (not served here): a typed view into a buffer view.
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace glTFLoader.Schema
{
    public class Accessor : GltfProperty
    {
        [JsonProperty("bufferView")]
        public int? BufferView { get; set; }

        [JsonProperty("componentType")]
        public ComponentTypeEnum ComponentType { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public TypeEnum Type { get; set; }

        [JsonProperty("max")]
        public float[] Max { get; set; }

        [JsonProperty("min")]
        public float[] Min { get; set; }

        /// <summary>
        /// Stored as the OpenGL type codes the glTF 2.0 specification names.
        /// </summary>
        public enum ComponentTypeEnum
        {
            BYTE = 5120,
            UNSIGNED_BYTE = 5121,
            SHORT = 5122,
            UNSIGNED_SHORT = 5123,
            UNSIGNED_INT = 5125,
            FLOAT = 5126,
        }

        public enum TypeEnum
        {
            SCALAR,
            VEC2,
            VEC3,
            VEC4,
            MAT2,
            MAT3,
            MAT4,
        }
    }
}
