/*
 * Extends the base material JSON serializer to write a material together with its precedence flag,
 * and to read both back. Serialize adds a HasPrecedence property to the object built by the base
 * class and emits compact single-line JSON.
 */
using Eltador.Cad.Materials;
using Eltador.Materials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor
{
    public class RevitMaterialJsonSerializer : MaterialJsonSerializer
    {
        private const string HasPrecedenceFieldName = "HasPrecedence";

        public static string Serialize(MaterialWithPrecedence materialWithPrecedence)
        {
            JObject jObject = Serialize(materialWithPrecedence.Material);
            // JObject.Add throws if the base serializer has already written a property named
            // HasPrecedence.
            jObject.Add(HasPrecedenceFieldName, materialWithPrecedence.HasPrecedence);

            return jObject.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static MaterialWithPrecedence Deserialize(string jsonString)
        {
            JObject jObject = JObject.Parse(jsonString);
            Material material = Deserialize(jObject);
            // A JSON string without a HasPrecedence property is read with the flag set to false.
            bool hasPrecedence = jObject[HasPrecedenceFieldName]?.ToObject<bool>() ?? false;

            return new MaterialWithPrecedence(material, hasPrecedence);
        }
    }
}
