// Stands in for glTFLoader.Schema.Node of the glTF2Loader package (not served here): a node of the scene graph, with the glTF 2.0 defaults for its transformation.
using Newtonsoft.Json;

namespace glTFLoader.Schema
{
    public class Node : GltfProperty
    {
        private static readonly float[] IdentityMatrix = [1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1];

        [JsonProperty("children")]
        public int[] Children { get; set; }

        [JsonProperty("mesh")]
        public int? Mesh { get; set; }

        [JsonProperty("matrix")]
        public float[] Matrix { get; set; } = (float[])IdentityMatrix.Clone();

        [JsonProperty("rotation")]
        public float[] Rotation { get; set; } = [0f, 0f, 0f, 1f];

        [JsonProperty("scale")]
        public float[] Scale { get; set; } = [1f, 1f, 1f];

        [JsonProperty("translation")]
        public float[] Translation { get; set; } = [0f, 0f, 0f];

        // A node holds either a matrix or translation, rotation and scale, so values left at
        // their defaults are not written.
        public bool ShouldSerializeMatrix() => !IsDefault(Matrix, IdentityMatrix);

        public bool ShouldSerializeRotation() => !IsDefault(Rotation, [0f, 0f, 0f, 1f]);

        public bool ShouldSerializeScale() => !IsDefault(Scale, [1f, 1f, 1f]);

        public bool ShouldSerializeTranslation() => !IsDefault(Translation, [0f, 0f, 0f]);

        private static bool IsDefault(float[] value, float[] defaultValue) =>
            value == null || value.AsSpan().SequenceEqual(defaultValue);
    }
}
