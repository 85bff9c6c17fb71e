using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Eltador.SiteContext
{
    /// <summary>
    /// Serialises a GlmSharp mat4 as a flat JSON array of 16 floats in the matrix's enumeration
    /// order.
    /// </summary>
    public class Mat4Converter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            mat4 val = (mat4)value;
            writer.WriteStartArray();
            foreach (float item in val)
            {
                writer.WriteValue(item);
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Fewer than 16 values throw IndexOutOfRangeException; extra values are ignored.
            float[] array = JArray.Load(reader).Values<float>().ToArray();
            // Values go back to the constructor in the order WriteJson enumerates them.
            return new mat4(array[0], array[1], array[2], array[3], array[4], array[5], array[6], array[7], array[8], array[9], array[10], array[11], array[12], array[13], array[14], array[15]);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(mat4);
        }
    }
}
