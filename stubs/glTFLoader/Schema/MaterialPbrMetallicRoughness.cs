// Stands in for glTFLoader.Schema.MaterialPbrMetallicRoughness of the glTF2Loader package (not served here): the metallic-roughness parameters of a material, with the glTF 2.0 defaults.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class MaterialPbrMetallicRoughness : GltfProperty
    {
        [JsonProperty("baseColorFactor")]
        public float[] BaseColorFactor { get; set; } = [1f, 1f, 1f, 1f];

        [JsonProperty("baseColorTexture")]
        public TextureInfo BaseColorTexture { get; set; }

        [JsonProperty("metallicFactor")]
        public float MetallicFactor { get; set; } = 1f;

        [JsonProperty("roughnessFactor")]
        public float RoughnessFactor { get; set; } = 1f;
    }
}
