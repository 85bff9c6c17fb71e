/*
 * Adds a boolean HasPrecedence field to the shared material JSON so a MaterialWithPrecedence
 * round-trips through one compact string; both methods hide the base class statics.
 */
using Eltador.Cad.Materials;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.Revit.Plugin.MaterialEditor;

public class RevitMaterialJsonSerializer : Eltador.Materials.MaterialJsonSerializer
{
    private const string HasPrecedenceFieldName = "HasPrecedence";

    public static new string Serialize(MaterialWithPrecedence materialWithPrecedence)
    {
        var jsonObject = Eltador.Materials.MaterialJsonSerializer.Serialize(materialWithPrecedence.Material);
        jsonObject.Add(HasPrecedenceFieldName, materialWithPrecedence.HasPrecedence);
        return jsonObject.ToString(Formatting.None);
    }

    public static new MaterialWithPrecedence Deserialize(string jsonString)
    {
        var jsonObject = JObject.Parse(jsonString);
        var material = Eltador.Materials.MaterialJsonSerializer.Deserialize(jsonObject);
        // A missing or null HasPrecedence field reads as false, so JSON without the flag still
        // deserializes.
        var preexists = jsonObject[HasPrecedenceFieldName]?.ToObject<bool>() ?? false;
        return new MaterialWithPrecedence(material, preexists);
    }
}
