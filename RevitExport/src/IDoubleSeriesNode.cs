/*
 * Same shape as IDoubleListNode, yet a distinct node type for doubles.
 */
#region Namespaces
using System.Collections.Generic;
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IDoubleSeriesNode : INode
    {
        IList<double> Values { get; }
    }
}
