// Stands in for glTFLoader.Schema.TextureInfo of the glTF2Loader package (not served here): a reference from a material to a texture.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class TextureInfo : GltfProperty
    {
        [JsonProperty("index")]
        public int? Index { get; set; }

        [JsonProperty("extensions")]
        public Dictionary<string, object> Extensions { get; set; }
    }
}
