/*
 * Stores material data as versioned XML in a material's attribute dictionary. Serialize writes the
 * current version number as a root attribute. Deserialize parses the text, drops a legacy type
 * attribute and runs each migration step from the stored version up to the current one on the XML
 * tree before XmlSerializer reads it. The result is then patched with default water or grass
 * parameters, a bump map kind and a self-illuminated type where the data calls for them. Failures
 * in the final XmlSerializer step are logged and give null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SerializedMaterialAttributeSerializer
    {
        private readonly ILogger _logger;

        public SerializedMaterialAttributeSerializer(ILogger logger)
        {
            _logger = logger;
        }

        public const string DictionaryName = "Eltador.Material";
        public const string DataKey = "MaterialData";

        private const string VersionAttributeName = "Version";
        /// <summary>
        /// Raising this value requires an UpdateMethods entry for the new number, because Update
        /// looks up every version between the stored one and this value.
        /// </summary>
        private const int CurrentVersion = 4;

        private static readonly System.Xml.Serialization.XmlSerializer XmlSerializer = new XmlSerializer(typeof(SerializedMaterial));
        /// <summary>
        /// Maps a version to the step that converts a document from the previous version into it;
        /// key 3, for instance, upgrades version 2 documents.
        /// </summary>
        private static readonly Dictionary<int, System.Action<XDocument>> UpdateMethods = new Dictionary<int, System.Action<XDocument>>();

        static SerializedMaterialAttributeSerializer()
        {
            UpdateMethods[1] = ConvertGlossyToRoughness;
            UpdateMethods[2] = ConvertGrassParameters;
            UpdateMethods[3] = SetOverrideWindSettingsDefault;
            UpdateMethods[4] = ConvertBumpMapKind;
        }

        public string Serialize(SerializedMaterial material)
        {
            XDocument SerializeXml(SerializedMaterial mat)
            {
                using (var stream = new MemoryStream())
                {
                    XmlSerializer.Serialize(stream, mat);

                    // XmlSerializer leaves the stream at its end, so it is rewound before
                    // XDocument reads it.
                    stream.Position = 0;
                    return XDocument.Load(stream);
                }
            }

            void SetVersion(XDocument doc, int version)
            {
                doc.Root?.SetAttributeValue(VersionAttributeName, XmlConvert.ToString(version));
            }

            string FormatXml(XDocument doc)
            {
                using (var stream = new MemoryStream())
                {
                    doc.Save(stream);
                    byte[] bufferWithXmlText = stream.ToArray();
                    return Encoding.UTF8.GetString(bufferWithXmlText);
                }
            }

            XDocument serializedMaterial = SerializeXml(material);
            // The version is stamped after serialization because SerializedMaterial itself has no
            // version property.
            SetVersion(serializedMaterial, CurrentVersion);
            return FormatXml(serializedMaterial);
        }

        public SerializedMaterial? Deserialize(string data)
        {
            XDocument ParseXml(string xmlData)
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlData)))
                {
                    return XDocument.Load(stream);
                }
            }

            void RemoveLegacyMacTypeAttribute(XDocument doc)
            {
                if (doc.Root == null)
                    return;

                // Matches any root attribute whose local name is type, in any namespace or casing,
                // with the value SketchupMaterial; only the first such attribute is removed.
                var legacyTypeAttribute = doc.Root
                                             .Attributes()
                                             .FirstOrDefault(e => string.Equals(e.Name.LocalName, "type", System.StringComparison.OrdinalIgnoreCase) &&
                                                                  string.Equals(e.Value, "SketchupMaterial", System.StringComparison.OrdinalIgnoreCase));
                legacyTypeAttribute?.Remove();
            }

            // A document without a Version attribute counts as version 0 and receives every
            // migration step.
            int GetVersion(XDocument doc)
            {
                var xAttribute = doc.Root?.Attribute(VersionAttributeName);
                if (xAttribute != null)
                    return XmlConvert.ToInt32(xAttribute.Value);
                return 0;
            }

            void Update(XDocument doc, int startVersion, int targetVersion)
            {
                // For example, a stored version 2 runs steps 3 and 4, and a version at or above
                // CurrentVersion runs none.
                for (int version = startVersion + 1; version <= targetVersion; version++)
                {
                    UpdateMethods[version](doc);
                }
            }

            SerializedMaterial? DeserializeXml(XDocument doc)
            {
                using (var stream = new MemoryStream())
                {
                    try
                    {
                        // The migrated tree is written back out and rewound, because XmlSerializer
                        // reads from a stream rather than from an XDocument.
                        doc.Save(stream);
                        stream.Position = 0;
                        var result = (SerializedMaterial)XmlSerializer.Deserialize(stream);
                        // Only one of the two parameter sets is defaulted, chosen by material
                        // type, and parameters already present are kept.
                        if (result.Type == SerializedMaterialType.WATER && result.WaterParameters == null)
                        {
                            result.WaterParameters = SerializedWaterMaterial.GetDefault();
                        }
                        else if ((result.Type == SerializedMaterialType.GRASS || result.Type == SerializedMaterialType.CARPET) && result.GrassParameters == null)
                        {
                            result.GrassParameters = SerializedGrassMaterial.GetDefault();
                        }
                        // A bump texture with bump type UNDEFINED is read as a plain bump map.
                        if (result.BumpMapType == SerializedBumpMapKind.UNDEFINED && result.BumpTexture != null)
                        {
                            result.BumpMapType = SerializedBumpMapKind.BUMP;
                        }

                        // A generic material with positive emissive strength is promoted to
                        // self-illuminated.
                        if (result.Type == SerializedMaterialType.GENERIC && result.EmissiveStrength > 0)
                            result.Type = SerializedMaterialType.SELF_ILLUMINATED;

                        return result;
                    }
                    catch (System.InvalidOperationException e)
                    {
                        // Only XmlSerializer failures land here; malformed XML or a failing
                        // migration step throws out of Deserialize instead.
                        _logger.LogException(e);
                        _logger.LogError($"Error during material deserialization, document:\r\n {doc}");
                        return null;
                    }
                }
            }

            // Order matters: the legacy attribute is removed and the migrations run before
            // XmlSerializer sees the document.
            var xml = ParseXml(data);
            RemoveLegacyMacTypeAttribute(xml);
            var version = GetVersion(xml);
            Update(xml, version, CurrentVersion);
            return DeserializeXml(xml);
        }

        public SerializedMaterial? ReadFrom(IMaterial material)
        {
            var serializedMaterial = material.AttributeDictionary(DictionaryName)?[DataKey];
            if (serializedMaterial == null)
                return null;
            return this.Deserialize(serializedMaterial);
        }

        /// <summary>
        /// Writes always carry CurrentVersion, so a material that is read and written again is
        /// stored in the newest format.
        /// </summary>
        public void WriteTo(SerializedMaterial materialData, IMaterial material)
        {
            var serializedMaterial = this.Serialize(materialData);
            IAttributeDictionary dictionary = material.AttributeDictionary(DictionaryName, create: true);
            dictionary[DataKey] = serializedMaterial;
        }

        private static void ConvertGlossyToRoughness(XDocument doc)
        {
            // Version 1 renames GlossyTexture to RoughnessTexture and flips its IsInverted flag,
            // so a texture stored as true becomes false.
            var glossyTexture = doc.Root?.Element("GlossyTexture");
            if (glossyTexture != null)
            {
                glossyTexture.Name = "RoughnessTexture";
                var isInverted = glossyTexture.Element("IsInverted");
                if (isInverted != null)
                {
                    var existing = XmlConvert.ToBoolean(isInverted.Value);
                    isInverted.Value = XmlConvert.ToString(!existing);
                }
            }
        }

        private static void ConvertGrassParameters(XDocument doc)
        {
            var grass = doc.Root?.Element("GrassParameters");
            if (grass != null)
            {
                // Version 2 divides the old integer Height and HeightVariation by ten, so 25
                // becomes 2.5; both elements must be present whenever GrassParameters exists.
                var height = grass.Element("Height");
                var heightVariation = grass.Element("HeightVariation");
                var oldHeight = XmlConvert.ToInt32(height.Value);
                var oldHeightVariation = XmlConvert.ToInt32(heightVariation.Value);
                height.Value = XmlConvert.ToString(oldHeight / 10.0);
                heightVariation.Value = XmlConvert.ToString(oldHeightVariation / 10.0);
            }
        }

        private static void SetOverrideWindSettingsDefault(XDocument doc)
        {
            var water = doc.Root?.Element("WaterParameters");
            // Version 3 adds OverrideWindSettings set to true to existing water parameters;
            // materials without them are left untouched.
            water?.Add(new XElement("OverrideWindSettings", XmlConvert.ToString(true)));
        }

        private static void ConvertBumpMapKind(XDocument doc)
        {
            var bumpMapType = doc.Root?.Element("BumpMapType");
            if (bumpMapType == null)
                return;

            // Version 4 renames the old enum names to BUMP and NORMAL, and any other value passes
            // through as it is.
            if (bumpMapType.Value == "HEIGHT_MAP")
                bumpMapType.Value = "BUMP";
            else if (bumpMapType.Value == "NORMAL_MAP")
                bumpMapType.Value = "NORMAL";
        }
    }
}
