/*
 * A tree node carrying one signed 64-bit long value.
 */
#region Namespaces
using RevitExport;
using static RevitExport.ExportContext;

#endregion

namespace RevitExport
{
    public interface ILongNode : INode
    {
        long Value { get; }
    }
}
