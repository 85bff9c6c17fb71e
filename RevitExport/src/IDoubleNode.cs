/*
 * A tree node carrying one double value, with no unit attached.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IDoubleNode : INode
    {
        double Value { get; }
    }
}
