/*
 * Writes a DirectedGraph as a GraphML document: node attribute keys first, then one graph element
 * holding every node followed by every edge. Nodes are numbered 0, 1, 2… in the enumeration order
 * of graph.Nodes, edges are numbered in the order of graph.Edges, and these integers stand in for
 * the node objects in the XML. Both the key declarations and the per-node values come from the
 * supplied IGraphAttributeProvider, whose declared types must appear in AttributeMapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Eltador.WorldExport.Dump
{
    public static class GraphMlSerializer
    {
        private static readonly XmlWriterSettings DefaultSettings = new XmlWriterSettings
        {
            Encoding = System.Text.Encoding.UTF8, IndentChars = "  ", Indent = true,
        };

        /// <summary>
        /// Maps value types to GraphML attribute types.
        /// </summary>
        private static readonly Dictionary<Type, AttributeType> AttributeMapping =
            new Dictionary<Type, AttributeType>
            {
                {typeof(bool), AttributeType.Boolean},
                {typeof(int), AttributeType.Int},
                {typeof(long), AttributeType.Long},
                {typeof(float), AttributeType.Float},
                {typeof(double), AttributeType.Double},
                {typeof(string), AttributeType.String},
            };

        /// <summary>
        /// Serializes the specified graph as GraphMl.
        /// </summary>
        /// <typeparam name="TNode">The type of the nodes within the graph.</typeparam>
        /// <param name="graph">The graph.</param>
        /// <param name="attributeProvider">The attribute provider.</param>
        /// <param name="stream">The stream.</param>
        /// <remarks>Does not close or flush the provided stream.</remarks>
        public static void Serialize<TNode>(
            DirectedGraph<TNode> graph,
            IGraphAttributeProvider<TNode> attributeProvider,
            Stream stream)
        {
            // The lambda captures the counter, which increments once per node as ToDictionary
            // enumerates, giving ids 0 to n-1.
            var nodeId = 0;
            var nodeIdLookup = graph.Nodes
                .ToDictionary(n => n, n => nodeId++);

            // Edges are materialized so their count can be written into parse.edges before the
            // edges themselves.
            var edges = graph.Edges
                .ToList();

            // The graph and graphml elements are never ended explicitly. Disposing the writer at
            // the end of this method closes the elements that are still open.
            using var writer = XmlWriter.Create(stream, DefaultSettings);

            BeginDocument(writer);
            WriteAttributes(writer, attributeProvider);
            WriteGraphStart(writer, "G", nodeIdLookup.Count, edges.Count);

            WriteNodes(writer, attributeProvider, nodeIdLookup);
            WriteEdges(writer, edges, nodeIdLookup);
        }

        private static void BeginDocument(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("graphml", "http://graphml.graphdrawing.org/xmlns");
        }

        private static void WriteAttributes<TNode>(
            XmlWriter writer,
            IGraphAttributeProvider<TNode> attributeProvider)
        {
            foreach (var attribute in attributeProvider.GetAttributes())
            {
                writer.WriteStartElement("key");
                writer.WriteAttributeString("id", attribute.Id);
                // Every key is declared for nodes only, since edges are written without data.
                writer.WriteAttributeString("for", "node");
                writer.WriteAttributeString("attr.name", attribute.Id);
                // For example, typeof(double) maps to AttributeType.Double and is written as
                // "double". An unmapped type makes MapType throw after any earlier keys have
                // already been written.
                writer.WriteAttributeString("attr.type", MapType(attribute.Type).ToString().ToLower());
                writer.WriteEndElement();
            }
        }

        private static void WriteGraphStart(XmlWriter writer, string id, int nodeCount, int edgeCount)
        {
            writer.WriteStartElement("graph");
            writer.WriteAttributeString("id", id);
            writer.WriteAttributeString("edgedefault", "directed");
            // The parse.* hints give a GraphML reader the node and edge counts, state that nodes
            // precede edges, and mark ids as free-form. The graph element is left open for the
            // nodes and edges that follow.
            writer.WriteAttributeString("parse.nodes", nodeCount.ToString());
            writer.WriteAttributeString("parse.edges", edgeCount.ToString());
            writer.WriteAttributeString("parse.order", "nodesfirst");
            writer.WriteAttributeString("parse.nodeids", "free");
            writer.WriteAttributeString("parse.edgeids", "free");
        }

        private static void WriteNodes<TNode>(XmlWriter writer, IGraphAttributeProvider<TNode> attributeProvider, IReadOnlyDictionary<TNode, int> nodeIdLookup)
        {
            foreach (var node in nodeIdLookup)
            {
                var value = node.Key;
                var intId = node.Value;
                WriteNode(writer, attributeProvider, value, intId);
            }
        }

        private static void WriteEdges<TNode>(XmlWriter writer, IEnumerable<Tuple<TNode, TNode>> edges, IReadOnlyDictionary<TNode, int> nodeIdLookup)
        {
            var edgeId = 0;
            foreach (var (source, target) in edges)
            {
                // Every edge endpoint must be a key of nodeIdLookup. A target that was never added
                // as a node makes the indexer throw KeyNotFoundException.
                WriteEdge(writer, edgeId++, nodeIdLookup[source], nodeIdLookup[target]);
            }
        }

        private static void WriteNode<TNode>(XmlWriter writer, IGraphAttributeProvider<TNode> attributeProvider, TNode node, int id)
        {
            writer.WriteStartElement("node");
            writer.WriteAttributeString("id", id.ToString());

            // Each value's Id is written as the key reference, so it should match an id declared
            // by WriteAttributes.
            foreach (var value in attributeProvider.ReadAttributes(node))
            {
                WriteData(writer, value.Id, value.Value);
            }

            writer.WriteEndElement();
        }

        private static void WriteEdge(XmlWriter writer, int edgeId, int sourceId, int targetId)
        {
            writer.WriteStartElement("edge");
            writer.WriteAttributeString("id", edgeId.ToString());
            writer.WriteAttributeString("source", sourceId.ToString());
            writer.WriteAttributeString("target", targetId.ToString());
            writer.WriteEndElement();
        }

        private static void WriteData(XmlWriter writer, string name, object value)
        {
            writer.WriteStartElement("data");
            writer.WriteAttributeString("key", name);
            // A null value produces an empty data element instead of being omitted.
            if (value != null)
            {
                // WriteValue writes the object in its XML schema form, for example a bool as true
                // or false.
                writer.WriteValue(value);
            }
            writer.WriteEndElement();
        }

        private enum AttributeType
        {
            Boolean,
            Int,
            Long,
            Float,
            Double,
            String,
        }

        private static AttributeType MapType(Type type)
        {
            // Lookup is by exact Type, so only the six listed types are accepted. A nullable or
            // derived type is rejected.
            if (AttributeMapping.TryGetValue(type, out var attributeType))
            {
                return attributeType;
            }

            throw new ArgumentException("The given type is not a valid GraphMl attribute type.");
        }
    }
}
