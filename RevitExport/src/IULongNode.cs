/*
 * A tree node carrying one unsigned 64-bit ulong value.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IULongNode : INode
    {
        ulong Value { get; }
    }
}
