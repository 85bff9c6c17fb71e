// Stands in for glTFLoader.Schema.Image of the glTF2Loader package (not served here): an image, referenced by its uri.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class Image : GltfProperty
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }
    }
}
