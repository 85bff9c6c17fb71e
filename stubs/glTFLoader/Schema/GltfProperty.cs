// Stands in for glTFLoader.Schema.GltfProperty of the glTF2Loader package (not served here): base of the schema classes; properties no class declares are kept as read and written back unchanged.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace glTFLoader.Schema
{
    public abstract class GltfProperty
    {
        [JsonExtensionData]
        private IDictionary<string, JToken> _otherProperties = new Dictionary<string, JToken>();
    }
}
