/*
 * Supplies the four string GraphML attributes for world graph nodes: Name, Type, Id and
 * DisplayText. Each node is first turned into a NodeInfo according to whether it is a model
 * definition, instance or content, and NodeInfo assembles the multi-line DisplayText from those
 * parts. Asset names are looked up in locally cached metadata files through one AssetNameProvider
 * shared by every NodeInfo.
 */
using Eltador.Cad.ExportedWorld;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Eltador.WorldExport.Dump
{
    public class WorldGraphAttributeProvider : IGraphAttributeProvider<object>
    {
        public IEnumerable<GraphAttributeType> GetAttributes()
        {
            yield return new GraphAttributeType("Name", typeof(string));
            yield return new GraphAttributeType("Type", typeof(string));
            yield return new GraphAttributeType("Id", typeof(string));
            yield return new GraphAttributeType("DisplayText", typeof(string));
        }

        public IEnumerable<GraphAttributeValue> ReadAttributes(object node)
        {
            // This is an iterator, so GetNodeInfo runs only on first enumeration. An unsupported
            // node type therefore throws while the serializer is already inside that node's
            // element.
            var info = GetNodeInfo(node);

            yield return new GraphAttributeValue("Name", info.Name);
            yield return new GraphAttributeValue("Id", info.Id);
            yield return new GraphAttributeValue("Type", info.Type);
            yield return new GraphAttributeValue("DisplayText", info.DisplayText);
        }

        private static NodeInfo GetNodeInfo(object node)
            => node switch
            {
                ExportedModelDefinition definition => NodeInfo.FromDefinition(definition),
                ExportedModelInstance instance => NodeInfo.FromInstance(instance),
                ExportedModelContent content => NodeInfo.FromContent(content),
                _ => throw new ArgumentException("Unsupported node type", nameof(node)),
            };

        private class NodeInfo
        {
            public string Type { get; }

            public string Id { get; }

            public string Name { get; }

            public string DisplayText { get; }

            private NodeInfo(string id, string name, string type, string additionalInfo = null)
            {
                Id = id;
                Type = type;
                Name = name;

                // Example: non-asset content of a class named X has a null id and name.
                // DisplayText becomes the line "X", then an empty line, then "Content".
                var builder = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(name))
                {
                    builder.AppendLine(name);
                }
                if (!string.IsNullOrWhiteSpace(id))
                {
                    // The empty line after the id separates it from the additional info.
                    builder.AppendLine(id);
                    builder.AppendLine();
                }
                if (!string.IsNullOrWhiteSpace(additionalInfo))
                {
                    builder.AppendLine(additionalInfo);
                }

                if (!string.IsNullOrWhiteSpace(type))
                {
                    builder.AppendLine();
                    builder.Append(type);
                }

                DisplayText = builder.ToString();
            }

            public static NodeInfo FromInstance(ExportedModelInstance instance)
                => new NodeInfo(instance.Id.ToString(), null, "Instance",
                    string.Join("\n", Info(instance)));

            private static IEnumerable<string> Info(ExportedModelInstance instance)
            {
                // A new formatter with default settings is created for each instance.
                yield return new GlmMatrixFormatter().Format(instance.Transformation);
                yield return instance.FamilyClass.ToString();
                if (instance.IsReadonly)
                    yield return "Readonly";
                if (!instance.IsVisible)
                    yield return "Invisible";
                if (!instance.IsLayerVisible)
                    yield return "Layer Invisible";
                // Flags are added only for read-only, not visible, layer not visible, or non-empty
                // parametric options data.
                if (!String.IsNullOrEmpty(instance.AssetParametricOptionsData))
                    yield return "Parametric Asset";
            }

            public static NodeInfo FromDefinition(ExportedModelDefinition definition)
                => new NodeInfo(definition.Id.ToString(), null, "Definition");

            /// <summary>
            /// This field is static, so one AssetEnvironment and one parser are shared by every
            /// FromContent call.
            /// </summary>
            private static readonly AssetNameProvider NameProvider = new AssetNameProvider();

            public static NodeInfo FromContent(ExportedModelContent content)
            {
                string idString = null;
                string name = null;
                // Only assets get a name and an id. Other content is identified just by its
                // runtime type name.
                if (content is ExportedAsset asset)
                {
                    name = NameProvider.GetName(asset.Id);
                    idString = asset.Id.ToString();
                }

                return new NodeInfo(idString, name, "Content", content.GetType().Name);
            }
        }

        private class AssetNameProvider
        {
            private readonly Assets.AssetEnvironment _assetEnvironment = new Assets.AssetEnvironment();
            private readonly Assets.AssetDefinitionParser _assetDefinitionParser = new Assets.AssetDefinitionParser(null);

            public string GetName(Guid assetId)
            {
                // Metadata is read synchronously from "<guid>.json" in the environment's metadata
                // directory. A missing or unparsable file falls back to the placeholder.
                var filepath = Path.Combine(_assetEnvironment.MetaDataDirectory, $"{assetId}.json");

                if (File.Exists(filepath))
                {
                    var assetMeta = File.ReadAllText(filepath);
                    if (_assetDefinitionParser.TryParseDefinition(assetMeta, out var definition))
                    {
                        return definition.Name;
                    }
                }

                // ideally we would fetch the metadata from online but this would require async methods throughout the
                // visitor and graph serializer
                return "<asset not cached>";
            }
        }
    }
}
