/*
 * A node with a count, whose children are indexed by position or by name.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface INodeList : INode
    {
        int Count { get; }

        INode this[int index] { get; }

        INode this[string name] { get; }
    }
}
