/*
 * Formats a 3D view's name and title into one descriptive text line.
 */
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.ExtensionMethods
{
    public static class View3DExtensionMethods
    {
        public static string GetInfoString(this View3D view3D)
        {
            return $"ViewName: {view3D.Name} ElementName: {view3D.Name} Title: {view3D.Title}";
        }
    }
}
