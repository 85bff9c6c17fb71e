/*
 * Converts settings to and from JSON of the form {"Version": 2, "Settings": {TypeName: value,
 * ...}}. Setting types are keyed by their short type name in a static lookup, which starts out
 * holding the nested types of Setting. Reading first runs the version update steps on the JSON,
 * then turns each known, non-obsolete entry back into its registered type. Writing takes only the
 * types a projection owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlmSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#pragma warning disable 649
namespace Eltador.EltadorSettings
{
    public class SettingsSerializer
    {
        private static readonly Dictionary<string, Type> SettingTypeLookup = new Dictionary<string, Type>();

        /// <summary>
        /// Keyed by the version the JSON is upgraded from: the step under key N runs on data
        /// stamped with version N before the loop moves on to N+1.
        /// </summary>
        private static readonly Dictionary<int, Func<JObject, JObject>> UpdateActions =
            new Dictionary<int, Func<JObject, JObject>>
            {
                { 1, ConvertObfuscatedTypeName }
            };

        private readonly ILogger _logger;

        /// <summary>
        /// Written into every serialized file; files with a lower version pass through the update
        /// steps when read.
        /// </summary>
        private const int SettingsVersion = 2;
        const string Settings = "Settings";
        const string Version = "Version";

        static SettingsSerializer()
        {
            RegisterSettingType(typeof(Setting).GetNestedTypes());
        }

        public SettingsSerializer(ILogger logger)
        {
            _logger = logger;
        }

        public string Serialize(SettingsProjection settingsProjection)
        {
            return SerializeToJsonObject(settingsProjection).ToString();
        }

        public JObject SerializeToJsonObject(SettingsProjection settingsProjection)
        {
            var settings = new List<KeyValuePair<Type, ISingleValueObject>>();
            foreach (var settingType in settingsProjection.OwnedValues)
            {
                // An owned type with no value in the data is logged and left out, instead of
                // failing the whole export.
                if (settingsProjection.SettingsData.AllData.TryGetValue(settingType, out var settingsValue))
                {
                    settings.Add(new KeyValuePair<Type, ISingleValueObject>(settingType, settingsValue));
                }
                else
                {
                    _logger.LogError($"Setting {settingType} not present in settingsProjection.SettingsData.AllData");
                }
            }
            return SerializeToJsonObject(settings);
        }

        public JObject SerializeToJsonObject(IEnumerable<KeyValuePair<Type, ISingleValueObject>> settings)
        {
            var versionProjection = new JProperty(Version, SettingsVersion);

            // Each setting becomes a property named by its short type name, which matches the keys
            // SettingTypeLookup uses on the way back in.
            var settingsProjection = new JObject(settings.Select(x =>
                new JProperty(x.Key.Name, JObject.FromObject(x.Value))));
            var settingsProperty = new JProperty(Settings, settingsProjection);

            return new JObject(versionProjection, settingsProperty);
        }

        public SettingsData Deserialize(string jsonString)
        {
            return Deserialize(JObject.Parse(jsonString));
        }

        public SettingsData Deserialize(JObject json)
        {
            // Updates run before reading, so the reading loop only has to know the current layout.
            json = UpdateSerializedSettingsData(json);

            SettingsData settingsData = new SettingsData();
            if (json.TryGetValue(Settings, out var settingsToken))
            {
                var properties = settingsToken.Children().OfType<JProperty>();
                foreach (var jProperty in properties)
                {
                    // Obsolete ActivePresetSetting obviously has no representation in settings anymore
                    if (SettingsGroups.Obsolete.Any(type => type.ToString() == jProperty.Name))
                    {
                        continue;
                    }

                    // Names not in the lookup are skipped without error, so entries for
                    // unregistered types are dropped silently.
                    if (SettingTypeLookup.TryGetValue(jProperty.Name, out var type))
                    {
                        var deserializedObject = jProperty.Value.ToObject(type);
                        settingsData.Set(type, (ISingleValueObject) deserializedObject);
                    }
                }
            }

            return settingsData;
        }

        private static JObject UpdateSerializedSettingsData(JObject json)
        {
            if (json.TryGetValue(Version, out var versionToken))
            {
                // Starting from the file's version, each step runs in turn until SettingsVersion
                // is reached. A version 1 file runs step 1 once, a version 2 file runs none, and a
                // file without Version is read as it is.
                for (var serializedSettingsDataVersion = (int) versionToken; serializedSettingsDataVersion < SettingsVersion; serializedSettingsDataVersion++)
                {
                    json = UpdateActions[serializedSettingsDataVersion](json);
                }
            }

            return json;
        }

        /// <summary>
        /// Adds the types to a reverse lookup for fast deserialization of settings
        /// </summary>
        /// <param name="types"></param>
        public static void RegisterSettingType(params Type[] types)
        {
            foreach(var type in types) 
            {
                // Dictionary.Add throws ArgumentException if a type with the same short name is
                // already registered, even when that type comes from another namespace.
                SettingTypeLookup.Add(type.Name, type);
            }
        }

        private static JObject ConvertObfuscatedTypeName(JObject json)
        {
            // Moves the old preset key's value under the name ActivePresetSetting; data without
            // Settings, or without that key, is returned unchanged.
            if (json.TryGetValue(Settings, out var settingTokenToken))
            {
                var settingToken = (JObject) settingTokenToken;
                var oldPresetSettingTypeName = "c59fa5581a448be81c6f6258ee5525929";
                if (settingToken.TryGetValue(oldPresetSettingTypeName, out var value))
                {
                    settingToken["ActivePresetSetting"] = value;
                    settingToken.Remove(oldPresetSettingTypeName); //remove the old one with the unreadable name
                }
            }

            return json;
        }
    }
}
#pragma warning restore 649
