/*
 * Same int Value member as IIntNode, but declared as a separate type.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IIntegerNode : INode
    {
        int Value { get; }
    }
}
