/*
 * A tree node carrying one string value.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IStringNode : INode
    {
        string Value { get; }
    }
}
