/*
 * A tree node whose value is a Revit DoubleArray.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IDoubleArrayNode : INode
    {
        Autodesk.Revit.DB.DoubleArray Value { get; }
    }
}
