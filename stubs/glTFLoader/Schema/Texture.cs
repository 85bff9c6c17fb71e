// Stands in for glTFLoader.Schema.Texture of the glTF2Loader package (not served here): a texture: an image source and a sampler.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class Texture : GltfProperty
    {
        [JsonProperty("source")]
        public int? Source { get; set; }
    }
}
