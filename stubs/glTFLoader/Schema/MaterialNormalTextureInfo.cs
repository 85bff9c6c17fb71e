// Stands in for glTFLoader.Schema.MaterialNormalTextureInfo of the glTF2Loader package (not served here): a reference from a material to its normal texture.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class MaterialNormalTextureInfo : GltfProperty
    {
        [JsonProperty("index")]
        public int? Index { get; set; }

        [JsonProperty("extensions")]
        public Dictionary<string, object> Extensions { get; set; }
    }
}
