/*
 * Turns view data into JSON and back with Newtonsoft.Json. Writing uses default serialization with
 * indentation, which includes each versionable object's TypeName and Version. Reading adds a
 * converter for abstract versionable types. It reads those two properties from the JSON and asks
 * the type resolver for the concrete type to build, and an unknown combination throws a
 * SerializationException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Eltador.EltadorViews
{
    public class EltadorViewsSerializer : IEltadorViewsSerializer
    {
        private readonly ITypeNameResolver _typeNameResolver;

        public EltadorViewsSerializer(ITypeNameResolver typeNameResolver)
        {
            _typeNameResolver = typeNameResolver;
        }

        public string Serialize(EltadorViewData viewData)
        {
            return JsonConvert.SerializeObject(viewData, Formatting.Indented);
        }

        public EltadorViewData Deserialize(string data)
        {
            // A new converter is made on every call and bound to the injected resolver.
            var versionableConverter = new VersionableConverter(_typeNameResolver);
            return JsonConvert.DeserializeObject<EltadorViewData>(data, versionableConverter);
        }


        private class VersionableConverter : JsonConverter
        {
            private readonly ITypeNameResolver _typeNameResolver;

            public VersionableConverter(ITypeNameResolver typeNameResolver)
            {
                _typeNameResolver = typeNameResolver;
            }
            /// <summary>
            /// With CanWrite false, Newtonsoft serializes normally and never calls WriteJson.
            /// </summary>
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                // Loads the whole object so the type fields can be read before re-reading the same
                // token as the resolved type.
                var token = JObject.Load(reader);
                var typeName = token["TypeName"].ToObject<string>();
                var version = token["Version"].ToObject<int>();

                var jsonReader = token.CreateReader();

                if (_typeNameResolver.TryResolve(objectType, typeName, version, out var type))
                {
                    // The resolved type is concrete, so CanConvert rejects it and this nested call
                    // uses default deserialization instead of recursing.
                    return serializer.Deserialize(jsonReader, type);
                }

                throw new SerializationException($"Can't deserialize {typeName} version {version}");
            }

            [SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
            public override bool CanConvert(Type objectType)
            {
                // Only abstract versionable types need the lookup; concrete ones deserialize
                // directly.
                if (objectType.IsAbstract &&
                    typeof(IVersionableData).IsAssignableFrom(objectType))
                {
                    return true;
                }

                return false;
            }
        }
    }
}
