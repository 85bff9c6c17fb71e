/*
 * Contract that exports a 3D view as ExportedViewData.
 */
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.Views
{
    public interface ICameraExporter
    {
        ExportedViewData ExportView(View3D view);
    }
}
