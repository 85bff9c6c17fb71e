/*
 * Builds a display label by joining three resource strings with the view's name, used twice, and
 * its title.
 */
using Autodesk.Revit.DB;

namespace MaterialConversion
{
    public static class View3DExtensions
    {
        public static string GetViewLabel(this View3D view3D)
        {
            return StringResources.ReadString(5012) + view3D.Name + StringResources.ReadString(5033) + view3D.Name + StringResources.ReadString(5062) + view3D.Title;
        }
    }
}
