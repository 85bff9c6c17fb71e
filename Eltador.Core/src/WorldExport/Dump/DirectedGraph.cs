/*
 * A directed graph kept as an adjacency map from each node to the set of its successors, so each
 * node appears once and each edge at most once.
 */
using System;
using System.Collections.Generic;

namespace Eltador.WorldExport.Dump
{
    public class DirectedGraph<TNode>
    {
        private readonly Dictionary<TNode, HashSet<TNode>> _nodesWithOutgoingEdges
            = new Dictionary<TNode, HashSet<TNode>>();

        public IEnumerable<TNode> Nodes => _nodesWithOutgoingEdges.Keys;

        /// <summary>
        /// Edges are yielded lazily, grouped by source node.
        /// </summary>
        public IEnumerable<Tuple<TNode, TNode>> Edges
        {
            get
            {
                foreach (var node in _nodesWithOutgoingEdges)
                {
                    foreach (var to in node.Value)
                    {
                        yield return Tuple.Create(node.Key, to);
                    }
                }
            }
        }

        public bool AddNode(TNode node)
        {
            if (_nodesWithOutgoingEdges.ContainsKey(node))
            {
                return false;
            }

            _nodesWithOutgoingEdges.Add(node, new HashSet<TNode>());
            return true;
        }

        /// <summary>
        /// from must already have been added, otherwise the indexer throws KeyNotFoundException. to
        /// is not added as a node.
        /// </summary>
        public void AddEdge(TNode from, TNode to)
        {
            _nodesWithOutgoingEdges[from].Add(to);
        }
    }
}
