using System;
using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Eltador.Json.Converter
{
	/// <summary>
	/// Json-converter for vec3 objects
	/// </summary>
	public class vec3Converter : JsonConverter
	{
		/// <summary>
		/// Can this object be converted to json?
		/// </summary>
		/// <param name="objectType">The type candidate</param>
		public override bool CanConvert(System.Type objectType)
		{
			return typeof(vec3) == objectType;
		}

		/// <summary>
		/// Reads a vec3 object
		/// </summary>
		/// <param name="reader">The Json-Reader</param>
		/// <param name="objectType">The type to read</param>
		/// <param name="existingValue">A possibly existing value</param>
		/// <param name="serializer">The Json-Serializer</param>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			// vec3 is a struct, so the values are set on a local copy that is then boxed on
			// return.
			var vec = new vec3();

			// Expects a JSON array of at least three numbers, for example [1.5, 0, -2], which
			// gives x=1.5, y=0, z=-2; elements past the third are ignored.
			var jArray = JArray.Load(reader);
			vec.x = (float)jArray[0];
			vec.y = (float)jArray[1];
			vec.z = (float)jArray[2];

			return vec;
		}

		/// <summary>
		/// Writes a vec3 object
		/// </summary>
		/// <param name="writer">The Json-Writer</param>
		/// <param name="value">The object to convert to Json</param>
		/// <param name="serializer">The Json-Serializer</param>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// A null value writes no token at all, so the property is left without a value in the
			// output.
			if (value == null) return;

			var vec = (vec3)value;
			writer.WriteStartArray();
			writer.WriteValue(vec.x);
			writer.WriteValue(vec.y);
			writer.WriteValue(vec.z);
			writer.WriteEndArray();
		}
	}
}
