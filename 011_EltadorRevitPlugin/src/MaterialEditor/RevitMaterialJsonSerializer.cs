/*
 * Adds a HasPrecedence boolean to the base material JSON. Serialize writes it next to the base
 * fields as compact JSON, and Deserialize reads the base material and then the flag.
 */
using Eltador.Cad.Materials;
using Eltador.Materials;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.Revit.Plugin.MaterialEditor
{
	public class RevitMaterialJsonSerializer : MaterialJsonSerializer
	{
		private const string HasPrecedenceFieldName = "HasPrecedence";

		public static string Serialize(MaterialWithPrecedence materialWithPrecedence)
		{
			var jobj = Serialize(materialWithPrecedence.Material);
			jobj.Add(HasPrecedenceFieldName, materialWithPrecedence.HasPrecedence);
			return jobj.ToString(Formatting.None);
		}

		public static MaterialWithPrecedence Deserialize(string jsonString)
		{
			var jobj = JObject.Parse(jsonString);
			var material = MaterialJsonSerializer.Deserialize(jobj);
			// A missing or null HasPrecedence field reads as false, so JSON saved without it loads
			// with no precedence.
			var hasPrecedence = jobj[HasPrecedenceFieldName]?.ToObject<bool>() ?? false;
			return new MaterialWithPrecedence(material, hasPrecedence);
		}
	}
}
