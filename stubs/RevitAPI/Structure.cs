// Stand-in for the Revit API (Autodesk.Revit.DB.Structure), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural
    }
}
