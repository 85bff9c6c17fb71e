/*
 * A tree node carrying a double value together with its Revit display unit.
 */
#region Namespaces
using RevitExport;
#endregion

namespace RevitExport
{
    public interface IUnitDoubleNode : INode
    {
        double                      Value { get; }
        Autodesk.Revit.DB.DisplayUnitType DisplayUnit { get; }
    }
}
