/*
 * Init-only holders pairing a 3D view with, optionally, its UI view.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Eltador.Revit.Plugin.Views;

public class ViewData
{
    public View3D View3D { get; init; }
}

public class UIViewData : ViewData
{
    public UIView UIView { get; init; }
}
