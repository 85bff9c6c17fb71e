// Stands in for glTFLoader.Schema.Buffer of the glTF2Loader package (not served here): a buffer of binary geometry, referenced by its uri.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class Buffer : GltfProperty
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("extensions")]
        public Dictionary<string, object> Extensions { get; set; }
    }
}
