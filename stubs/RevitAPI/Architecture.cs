// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture), the host program's own library: only the types and members
// the Eltador Revit plug-in calls, holding plain state so the plug-in can run without Revit.
namespace Autodesk.Revit.DB.Architecture
{
    public class Stairs : Autodesk.Revit.DB.Element
    {
    }
}
