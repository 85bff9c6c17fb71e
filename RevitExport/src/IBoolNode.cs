/*
 * A tree node that carries a single bool value.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IBoolNode : INode
    {
        bool Value { get; }
    }
}
