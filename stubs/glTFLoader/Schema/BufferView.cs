// Stands in for glTFLoader.Schema.BufferView of the glTF2Loader package (not served here): a slice of a buffer.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class BufferView : GltfProperty
    {
        [JsonProperty("buffer")]
        public int Buffer { get; set; }

        [JsonProperty("byteOffset")]
        public int ByteOffset { get; set; }

        [JsonProperty("byteLength")]
        public int ByteLength { get; set; }
    }
}
