/*
 * A tree node carrying one 32-bit int value.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IIntNode : INode
    {
        int Value { get; }
    }
}
