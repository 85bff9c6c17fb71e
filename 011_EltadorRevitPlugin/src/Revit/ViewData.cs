/*
 * Holds a 3D view; the init-only property is set only when the object is created.
 */
using Autodesk.Revit.DB;

#nullable enable
namespace Eltador.Revit.Plugin.Revit
{
    public class ViewData
    {
        public View3D View3D { get; init; }
    }
}
