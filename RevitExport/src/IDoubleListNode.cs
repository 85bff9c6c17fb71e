/*
 * A tree node that exposes its values as a list of doubles.
 */
#region Namespaces
using System.Collections.Generic;
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IDoubleListNode : INode
    {
        IList<double> Values { get; }
    }
}
