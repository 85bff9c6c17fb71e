/*
 * Converts SketchupMaterial objects to and from versioned XML and stores them in a material's
 * attribute dictionary. Saving serializes to an XDocument, stamps the root with a Version
 * attribute and stores the result as UTF-8 text. Loading parses the text and reads that version,
 * treating a missing attribute as 0. It then runs every correction newer than that version in
 * order, and only then deserializes the document. All instances share one static XmlSerializer,
 * whose UnknownElement hook maps a "filepath" element onto a texture's Filepath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Eltador.Sketchup.Plugin.Export;

namespace LightEditing
{
    // ReSharper disable once InconsistentNaming
    public class MaterialXmlSerializer
    {
        private static readonly XmlSerializer Serializer;
        private readonly ILogger logger;

        public MaterialXmlSerializer(ILogger logger)
        {
            this.logger = logger;
        }

        static MaterialXmlSerializer()
        {
            Serializer = new XmlSerializer(typeof(SketchupMaterial));
            // The XmlSerializer raises this for elements it cannot map. A "filepath" element read
            // while filling a SketchupTexture is copied into Filepath, and any other unknown
            // element is dropped.
            Serializer.UnknownElement += (sender, args) =>
            {
                if (args.Element.Name == "filepath")
                {
                    if (args.ObjectBeingDeserialized is SketchupTexture texture)
                    {
                        texture.Filepath = args.Element.InnerText;
                    }
                }
            };
        }

        public const string MaterialSchemaName = "Eltador.Material";
        public const string MaterialDataElement = "MaterialData";

        private const string VersionAttributeName = "Version";

        /// <summary>
        /// Written on save and used as the upgrade target on load. Corrections needs an entry for
        /// every version from 1 up to this value, or ApplyUpgrades throws KeyNotFoundException.
        /// </summary>
        private const int CurrentVersion = 1;

        /// <summary>
        /// Keyed by target version: entry N edits a version N-1 document in place so that it
        /// matches version N.
        /// </summary>
        private static readonly Dictionary<int, Action<XDocument>> Corrections = new Dictionary<int, Action<XDocument>>
        {
            [1] = document =>
            {
                // The version 1 upgrade renames the root's emitEnabled element to isEmissive and
                // negates its isInverted child, so "true" becomes "false". Documents without
                // emitEnabled are left unchanged.
                XElement existingEmitProperty = document.Root?.Element("emitEnabled");
                if (existingEmitProperty != null)
                {
                    existingEmitProperty.Name = "isEmissive";
                    XElement invert = existingEmitProperty.Element("isInverted");

                    if (invert != null)
                    {
                        bool previousValue = XmlConvert.ToBoolean(invert.Value);

                        invert.Value = XmlConvert.ToString(!previousValue);
                    }
                }
            }
        };

        internal static XDocument SerializeMaterial(SketchupMaterial material)
        {
            var stream = new MemoryStream();

            try
            {
                Serializer.Serialize(stream, material);
                // Serialize leaves the position at the end of the stream, so it must be rewound
                // before XDocument.Load can read anything.
                stream.Position = 0;

                return XDocument.Load(stream);
            }
            finally
            {
                stream?.Dispose();
            }
        }

        internal static void SetVersionAttribute(XDocument document, int version)
        {
            var root = document.Root;

            if (root == null)
            {
                return;
            }

            // XmlConvert writes culture-invariant text, which matches the XmlConvert.ToInt32 call
            // in ReadVersion.
            root.SetAttributeValue(VersionAttributeName, XmlConvert.ToString(version));
        }

        internal static string ToXmlString(XDocument document)
        {
            var stream = new MemoryStream();

            try
            {
                document.Save(stream);
                byte[] bytes = stream.ToArray();

                return Encoding.UTF8.GetString(bytes);
            }
            finally
            {
                stream?.Dispose();
            }
        }

        internal static XDocument ParseXml(string serialization)
        {
            // Uses the same UTF-8 encoding that ToXmlString uses to decode.
            using(var stream = new MemoryStream(Encoding.UTF8.GetBytes(serialization)))
            {
                return XDocument.Load(stream);
            }
        }

        internal static int ReadVersion(XDocument document)
        {
            var versionAttribute = document.Root.Attribute(VersionAttributeName);

            // A document without a Version attribute counts as version 0, so every correction runs
            // on it.
            if (versionAttribute == null)
            {
                return 0;
            }

            return XmlConvert.ToInt32(versionAttribute.Value);
        }

        internal static void ApplyUpgrades(XDocument document, int currentVersion, int latestVersion)
        {
            // Runs each version after currentVersion up to latestVersion. For example,
            // currentVersion 0 and latestVersion 1 run only Corrections[1], and a currentVersion
            // of 1 or more runs nothing.
            for (int version = currentVersion + 1; version <= latestVersion; ++version)
            {
                Corrections[version](document);
            }
        }

        private SketchupMaterial Deserialize(XDocument document)
        {
            using (var stream = new MemoryStream())
            {
                try
                {
                    // XmlSerializer reads from a stream, so the upgraded XDocument is saved to one
                    // and then rewound.
                    document.Save(stream);

                    stream.Position = 0;

                    var material = (SketchupMaterial)Serializer.Deserialize(stream);

                    // Data without a parameter block gets defaults, so WATER and GRASS materials
                    // always come back with non-null parameters.
                    if (material.Type == SketchupMaterialType.WATER && material.WaterParameters == null)
                    {
                        material.WaterParameters = SketchupWaterMaterial.CreateDefault();
                    }
                    if (material.Type == SketchupMaterialType.GRASS && material.GrassParameters == null)
                    {
                        material.GrassParameters = SketchupGrassMaterial.CreateDefault();
                    }

                    return material;
                }
                catch (InvalidOperationException exception)
                {
                    Log.LogException(logger, exception, null, LogLevel.Error);

                    Log.LogMessage(logger, $"Rejected deserialization of Material document: {document}");

                    return null;
                }
            }
        }

        public string SerializeToXml(SketchupMaterial material)
        {
            var document = SerializeMaterial(material);

            SetVersionAttribute(document, CurrentVersion);

            return ToXmlString(document);
        }

        public SketchupMaterial DeserializeFromXml(string serialization)
        {
            var document = ParseXml(serialization);

            int version = ReadVersion(document);

            // Upgrades have to run before Deserialize so that the element names match what
            // SketchupMaterial expects.
            ApplyUpgrades(document, version, CurrentVersion);

            return Deserialize(document);
        }

        public SketchupMaterial LoadFromAttributes(IMaterial element)
        {
            // Passing false means a missing dictionary is not created, so a missing dictionary or
            // a missing key gives null.
            var serialization = element.AttributeDictionary(MaterialSchemaName, false)?[MaterialDataElement];

            if (serialization == null)
            {
                return null;
            }

            return DeserializeFromXml(serialization);
        }

        public void SaveToAttributes(IMaterial element, SketchupMaterial material)
        {
            string serialization = SerializeToXml(material);
            // Passing true creates the dictionary if it is missing, and any earlier value under
            // MaterialDataElement is overwritten.
            var writeAttributeDictionary = element.AttributeDictionary(MaterialSchemaName, true);
            writeAttributeDictionary[MaterialDataElement] = serialization;
        }
    }
}
