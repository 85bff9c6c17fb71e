// Stands in for glTFLoader.Schema.Material of the glTF2Loader package (not served here): a material, with the glTF 2.0 defaults.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class Material : GltfProperty
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("pbrMetallicRoughness")]
        public MaterialPbrMetallicRoughness PbrMetallicRoughness { get; set; }

        [JsonProperty("normalTexture")]
        public MaterialNormalTextureInfo NormalTexture { get; set; }

        [JsonProperty("emissiveFactor")]
        public float[] EmissiveFactor { get; set; } = [0f, 0f, 0f];

        [JsonProperty("doubleSided")]
        public bool DoubleSided { get; set; }

        [JsonProperty("extensions")]
        public Dictionary<string, object> Extensions { get; set; }
    }
}
