using Eltador.Cad.ExportedWorld;

namespace Eltador.WorldExport.Dump
{
    /// <summary>
    /// Implements helper methods to construct a directed graph from world tree nodes.
    /// </summary>
    /// <remarks>
    /// This class is intended for debugging purposes and does not guarantee to produce a correct DAG.
    /// </remarks>
    public class WorldGraphBuilder
    {
        /// <summary>
        /// Nodes are typed as object so definitions, instances and contents can share one graph.
        /// The equality of those types decides when a node is reused.
        /// </summary>
        private readonly DirectedGraph<object> _graph = new DirectedGraph<object>();

        private WorldGraphBuilder()
        {
        }

        /// <summary>
        /// Builds a graph starting with the specified definition,
        /// recursively traversing the world graph over its child instances.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        public static DirectedGraph<object> CreateFrom(ExportedModelDefinition rootNode)
        {
            var builder = new WorldGraphBuilder();
            builder.AddNode(rootNode);
            return builder._graph;
        }

        /// <summary>
        /// Builds a graph starting with the specified instance,
        /// recursively traversing the world graph over its child instances.
        /// </summary>
        /// <param name="rootNode">The root node.</param>
        public static DirectedGraph<object> CreateFrom(ExportedModelInstance rootNode)
        {
            var builder = new WorldGraphBuilder();
            builder.AddNode(rootNode);
            return builder._graph;
        }

        private void AddNode(ExportedModelDefinition definition)
        {
            // A node that was already visited is not expanded again. This stops recursion on
            // shared definitions and on cycles.
            if (!_graph.AddNode(definition))
            {
                return;
            }

            foreach (var subInstance in definition.SubInstances)
            {
                // The child is added before the edge, so every edge target exists as a node when
                // the serializer looks up its id.
                AddNode(subInstance);
                _graph.AddEdge(definition, subInstance);
            }

            if (definition.Content != null)
            {
                AddNode(definition.Content);
                _graph.AddEdge(definition, definition.Content);
            }
        }

        private void AddNode(ExportedModelInstance instance)
        {
            if (!_graph.AddNode(instance))
            {
                return;
            }

            AddNode(instance.Definition);
            _graph.AddEdge(instance, instance.Definition);
        }

        private void AddNode(ExportedModelContent content)
        {
            // Contents are leaves, and adding the same content again has no effect.
            _graph.AddNode(content);
        }
    }
}
