/*
 * Creates a parameter Definition inside a Definitions collection from a name, a parameter type, a
 * description, a GUID, and visibility and user-edit flags.
 */
#region Namespaces
using System;
using RevitExport;
using static RevitExport.ExportContext;

#endregion

namespace RevitExport
{
    public interface ISharedParameterFactory
    {
        Autodesk.Revit.DB.Definition CreateDefinition(Autodesk.Revit.DB.Definitions definitions, string name, Autodesk.Revit.DB.ParameterType parameterType, string description, System.Guid guid, bool visible, bool userModifiable);
    }
}
