/*
 * A tree node carrying one single-precision float value.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IFloatNode : INode
    {
        float Value { get; }
    }
}
