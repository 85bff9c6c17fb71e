// Stands in for glTFLoader.Schema.Mesh of the glTF2Loader package (not served here): a mesh made of primitives.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class Mesh : GltfProperty
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("primitives")]
        public MeshPrimitive[] Primitives { get; set; }
    }
}
