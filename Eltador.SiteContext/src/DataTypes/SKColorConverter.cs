using Newtonsoft.Json;
using SkiaSharp;
using System;

namespace Eltador.SiteContext.DataTypes
{
    /// <summary>
    /// Json.Net predates NullableStructConverter being a thing, since it needs support for custom types and thus gets added way later
    /// So we need that class instead, since something like SKColor? would just get serialized into just plain "{}"
    /// </summary>
    public sealed class SKColorConverter : JsonConverter
    {
        /// <summary>
        /// Accepting both forms lets the same attribute sit on SKColor and SKColor? properties.
        /// </summary>
        public override bool CanConvert(Type objectType) => (objectType == typeof(SKColor)) || (objectType == typeof(SKColor?));

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Null tokens and empty strings fall through to the defaults below; any other string
            // goes to SKColor.Parse unchanged.
            if (reader.Value is string valueString && !string.IsNullOrEmpty(valueString))
            {
                return SKColor.Parse(valueString);
            }

            // A plain SKColor gets the all-zero color, transparent black; a nullable one gets
            // null.
            return objectType == typeof(SKColor)
                ? new SKColor()
                : default(SKColor?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is SKColor color)
            {
                // Written in SKColor's hex text form, the form SKColor.Parse reads back.
                writer.WriteValue(color.ToString());
            }
            else
            {
                writer.WriteNull();
            }
        }
    }
}
