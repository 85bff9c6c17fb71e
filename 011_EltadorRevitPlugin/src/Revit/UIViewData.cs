/*
 * Extends ViewData by pairing the 3D view with its Revit UIView.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

#nullable enable
namespace Eltador.Revit.Plugin.Revit
{
    public class UIViewData : ViewData
    {
        public UIView UIView { get; init; }
    }
}
