// Stands in for glTFLoader.Schema.Gltf of the glTF2Loader package (not served here): the root object of a glTF 2.0 document.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    /// <summary>
    /// Unlike the package's Gltf, this stub has no Asset, Scene, Scenes, Samplers, Skins,
    /// Animations or Cameras.
    /// </summary>
    public class Gltf : GltfProperty
    {
        [JsonProperty("extensionsUsed")]
        public string[] ExtensionsUsed { get; set; }

        [JsonProperty("extensionsRequired")]
        public string[] ExtensionsRequired { get; set; }

        [JsonProperty("accessors")]
        public Accessor[] Accessors { get; set; }

        [JsonProperty("buffers")]
        public Buffer[] Buffers { get; set; }

        [JsonProperty("bufferViews")]
        public BufferView[] BufferViews { get; set; }

        [JsonProperty("images")]
        public Image[] Images { get; set; }

        [JsonProperty("materials")]
        public Material[] Materials { get; set; }

        [JsonProperty("meshes")]
        public Mesh[] Meshes { get; set; }

        [JsonProperty("nodes")]
        public Node[] Nodes { get; set; }

        [JsonProperty("textures")]
        public Texture[] Textures { get; set; }
    }
}
