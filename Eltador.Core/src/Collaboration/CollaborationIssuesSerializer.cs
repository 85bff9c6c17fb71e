/*
 * Wraps embedded collaboration data in a JSON object with a "Name" and a "Payload" property and
 * converts it in both directions. Issue payloads go through a per-call Json.NET serializer that
 * carries the vector and quaternion read converters plus a state converter. On load, the raw
 * payload first passes through in-place sanitize steps, then the issues are bound, each is marked
 * as fully constructed, and MaxId is read. Resource payloads use Json.NET's default conversion
 * with no sanitizing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Eltador.Collaboration
{
    /// <summary>
    /// The issue methods are public members, while the resource methods are explicit interface
    /// implementations, so callers reach those only through
    /// IEmbeddedDataSerializer&lt;CollaborationResourceData&gt;.
    /// </summary>
    public class CollaborationIssuesSerializer : IEmbeddedDataSerializer<EmbeddedIssuesData>,
                                                 IEmbeddedDataSerializer<CollaborationResourceData>
    {
        private const string NameProperty    = "Name";
        private const string PayloadProperty = "Payload";

        #region Sanitization

        /// <summary>
        /// Holds the read converters shared by both issue paths; each call builds its own
        /// serializer from these settings before adding its state converter.
        /// </summary>
        private readonly JsonSerializerSettings _globalSettings;

        /// <summary>
        /// Read once at construction from the setting's DefaultValue and written into issues whose
        /// author is missing or empty.
        /// </summary>
        private readonly string _defaultAuthor;

        /// <summary>
        /// Run in list order on the raw payload JObject and change it in place before any issue is
        /// bound.
        /// </summary>
        private readonly List<Action<JObject>> _sanitizeActions;

        public CollaborationIssuesSerializer()
        {
            _globalSettings = new JsonSerializerSettings();
            _globalSettings.Converters.Add(new Vector3Converter());
            _globalSettings.Converters.Add(new QuaternionConverter());

            _defaultAuthor = new EltadorSettings.Setting.CollaborationUsername().DefaultValue;

            _sanitizeActions = new List<Action<JObject>>()
            {
                VerifyExternalGuid,
                SetCreationAuthor,
                MigrateViewPortImage,
            };
        }

        /// <summary>
        /// Each sanitize step iterates this result directly, so the payload is expected to hold an
        /// Issues array.
        /// </summary>
        private static JArray GetIssues(JObject collaborationIssuesData)
            => collaborationIssuesData.Value<JArray>(nameof(EmbeddedIssuesData.Issues));

        private void VerifyExternalGuid(JObject collaborationIssuesData)
        {
            var existingExternalGuids = new HashSet<Guid>();

            foreach(var issue in GetIssues(collaborationIssuesData))
            {
                var externalGuid = issue.SelectToken(nameof(ICollaborationIssue.ExternalGuid))?.ToObject<Guid>() ?? default;
                // Example: external guids A, missing, A give A kept, a new guid for the second
                // issue and a new guid for the third, because Add returns false for the repeated
                // A.
                if(externalGuid == default || !existingExternalGuids.Add(externalGuid))
                {
                    // Set random id if issue has no external id at all or if there is already
                    // an issue in the viewpoint that has the same external id
                    issue[nameof(ICollaborationIssue.ExternalGuid)] = Guid.NewGuid();
                }
            }
        }

        private void SetCreationAuthor(JObject collaborationIssuesData)
        {
            foreach(var issue in GetIssues(collaborationIssuesData))
            {
                var author = issue.SelectToken(nameof(ICollaborationIssue.Author))?.ToObject<string>();
                // Treats both a missing token and an empty string as having no author.
                if(string.IsNullOrEmpty(author))
                {
                    issue[nameof(ICollaborationIssue.Author)] = _defaultAuthor;
                }
            }
        }

        private void MigrateViewPortImage(JObject collaborationIssuesData)
        {
            // The cast requires every issue entry to be a JSON object.
            foreach(JObject issue in GetIssues(collaborationIssuesData))
            {
                var viewportImage = "ViewportImage";

                var image = issue.SelectToken(viewportImage);
                if(image != null)
                {
                    // Copies the legacy value under the IViewport.Image name, replacing any Image
                    // value already there, and removes the old key so only the new one is bound.
                    issue[nameof(IViewport.Image)] = image.ToString();
                    issue.Remove(viewportImage);
                }
            }
        }

        #endregion

        #region Issues

        private class Vector3Converter : FloatArrayConverter<vec3>
        {
            protected override vec3 CreateT(float[] values) => new vec3(values[0], values[1], values[2]);
        }

        private class QuaternionConverter : FloatArrayConverter<quat>
        {
            protected override quat CreateT(float[] values) => new quat(values[0], values[1], values[2], values[3]);
        }

        /// <summary>
        /// Reads a JSON array of floats into a GlmSharp struct; the number of values read equals
        /// the number of floats a default T enumerates. Writing is not supported.
        /// </summary>
        private abstract class FloatArrayConverter<T> : JsonConverter<T?>
            where T : struct, IEnumerable<float>
        {
            protected abstract T CreateT(float[] values);

            public override T? ReadJson(JsonReader reader, Type objectType, T? existingValue,
                bool hasExistingValue, JsonSerializer serializer)
            {
                switch(reader.TokenType)
                {
                    case JsonToken.StartArray:
                        // Each ReadAsDouble advances to the next array element. For vec3 and
                        // [1,2,3], three calls yield 1, 2 and 3, and the following Read leaves the
                        // reader on the closing bracket, which is where Json.NET expects a
                        // converter to stop.
                        var values = new T().Select(_ => (float)reader.ReadAsDouble()).ToArray();
                        reader.Read();
                        return CreateT(values);

                    // A JSON null becomes a null struct value.
                    case JsonToken.Null:
                        return null;

                    // Any other token, such as an object, is rejected.
                    default:
                        throw new InvalidOperationException();
                }
            }

            /// <summary>
            /// With CanWrite false, Json.NET skips this converter when writing and serializes the
            /// type its default way.
            /// </summary>
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, T? value, JsonSerializer serializer)
                => throw new NotImplementedException();
        }

        /// <summary>
        /// Reads a state either as an integer Id looked up in a given state list or as a full
        /// object, and writes it as an Id when it is a property value.
        /// </summary>
        private class StateConverter : JsonConverter<CollaborationIssueState>
        {
            private readonly Dictionary<int, CollaborationIssueState> _states;

            public StateConverter(IEnumerable<CollaborationIssueState> states)
            {
                // ToDictionary throws if two states share an Id.
                _states = states.ToDictionary(s => s.Id);
            }

            public override CollaborationIssueState ReadJson(JsonReader reader, Type objectType, CollaborationIssueState existingValue,
                bool hasExistingValue, JsonSerializer serializer)
            {
                if(reader.TokenType == JsonToken.Integer)
                {
                    var id = Convert.ToInt32(reader.Value);
                    // An Id that is not in the list maps to CollaborationIssueState.Unknown
                    // instead of failing.
                    return _states.TryGetValue(id, out var state) ? state : CollaborationIssueState.Unknown;
                }

                var jobject = JToken.ReadFrom(reader);
                // ToObject is called without the serializer, so this converter is not applied
                // again to the full object.
                return jobject.ToObject<CollaborationIssueState>();
            }

            public override void WriteJson(JsonWriter writer, CollaborationIssueState value, JsonSerializer serializer)
            {
                // To be consistent with the deserialization, if only an integer is expected,
                // we send back an integer
                if(writer.WriteState == WriteState.Property)
                {
                    writer.WriteValue(value.Id);
                }
                else
                {
                    // Inside an array, such as the payload's state list, each state is written as
                    // a full object instead of an Id.
                    var jobject = JToken.FromObject(value);
                    jobject.WriteTo(writer);
                }
            }
        }

        #endregion

        #region Embedded Data

        public string Serialize(EmbeddedData<EmbeddedIssuesData> data)
        {
            var nameProp = new JProperty(NameProperty, data.Name);

            var innerSerializer = JsonSerializer.Create(_globalSettings);
            // With this converter, an issue's state property is written as its integer Id.
            innerSerializer.Converters.Add(new StateConverter(data.Payload.States));
            var payloadProp = new JProperty(PayloadProperty, JObject.FromObject(data.Payload, innerSerializer));

            var obj = new JObject(nameProp, payloadProp);
            return obj.ToString();
        }

        public EmbeddedData<EmbeddedIssuesData> Deserialize(string jsonSerializedData)
        {
            var obj = JObject.Parse(jsonSerializedData);
            // The Name property is not touched by sanitizing; only the payload is rewritten.
            var payload = (JObject)obj.SelectToken(PayloadProperty);

            // Sanitizing has to come before binding so the issues are created with unique external
            // guids, an author and the migrated Image value.
            foreach(var action in _sanitizeActions)
            {
                action(payload);
            }

            var innerSerializer = JsonSerializer.Create(_globalSettings);
            // Loading always resolves states against EltadorStates, whatever state list was
            // saved.
            innerSerializer.Converters.Add(new StateConverter(CollaborationIssueState.EltadorStates));

            // The converter added above turns each stored state Id back into a state from
            // EltadorStates.
            var deserializedIssues = (payload.Value<JArray>(nameof(EmbeddedIssuesData.Issues))).ToObject<DeserializedIssue[]>(innerSerializer);
            foreach(var issue in deserializedIssues)
            {
                // Done only after the whole array is bound, so each issue is marked once all of
                // its properties are set.
                issue.MarkAsFullyConstructed();
            }

            var maxIssueId = payload.Value<int>(nameof(EmbeddedIssuesData.MaxId));

            return new EmbeddedData<EmbeddedIssuesData>(obj.Value<string>(NameProperty),
                                                        new EmbeddedIssuesData(deserializedIssues, maxIssueId, CollaborationIssueState.EltadorStates));
        }

        /// <summary>
        /// Parses the whole text but reads only Name, without sanitizing or binding the payload.
        /// </summary>
        public string ExtractEmbeddedName(string jsonSerializedData)
        {
            var obj = JObject.Parse(jsonSerializedData);
            return obj.Value<string>(NameProperty);
        }

        string IEmbeddedDataSerializer<CollaborationResourceData>.Serialize(EmbeddedData<CollaborationResourceData> data)
        {
            var nameProp = new JProperty(NameProperty, data.Name);
            // Uses Json.NET defaults without the shared settings, so the byte arrays become base64
            // strings.
            var payloadProp = new JProperty(PayloadProperty, JObject.FromObject(data.Payload));

            var obj = new JObject(nameProp, payloadProp);
            return obj.ToString();
        }

        EmbeddedData<CollaborationResourceData> IEmbeddedDataSerializer<CollaborationResourceData>.Deserialize(string jsonSerializedData)
        {
            var obj = JObject.Parse(jsonSerializedData);
            // Reads the payload back through Json.NET defaults, matching the write side.
            var payload = obj.SelectToken(PayloadProperty).ToObject<CollaborationResourceData>();

            return new EmbeddedData<CollaborationResourceData>(obj.Value<string>(NameProperty), payload);
        }

        #endregion
    }
}
