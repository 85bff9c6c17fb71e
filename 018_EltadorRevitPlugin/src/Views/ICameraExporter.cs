using Autodesk.Revit.DB;
using Eltador.Cad.UI.InputEvents;

namespace Eltador.Revit.Plugin.Views
{
    /// <summary>
    /// Gets the camera data of a 3D view.
    /// </summary>
    public interface ICameraExporter
    {
        ExportedViewData ExportView(View3D view);
    }
}
