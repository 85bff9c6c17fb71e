/*
 * Generic contract that lists attribute types and reads their values for one graph node.
 */
using System.Collections.Generic;

namespace Eltador.WorldExport.Dump
{
    public interface IGraphAttributeProvider<TNode>
    {
        IEnumerable<GraphAttributeType> GetAttributes();

        IEnumerable<GraphAttributeValue> ReadAttributes(TNode node);
    }
}
