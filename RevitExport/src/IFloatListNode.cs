/*
 * A tree node that exposes its values as a list of single-precision floats.
 */
#region Namespaces
using System.Collections.Generic;
using RevitExport;
using static RevitExport.ExportContext;

#endregion

namespace RevitExport
{
    public interface IFloatListNode : INode
    {
        IList<float> Values { get; }
    }
}
