using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Eltador.Revit.Plugin.Views
{
    public partial class RevitCameraSync
    {
        /// <summary>
        /// The exported data of a perspective view is cached, so it is exported again only when the active 3D view
        /// itself was modified.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (!DoesRenderingStateAllowCameraSync() ||
                !TryGetActiveView3D(out var activeView3D))
            {
                return;
            }

            if (activeView3D.IsPerspective && e.GetModifiedElementIds(new ElementClassFilter(typeof(View3D)))
                                                .Contains(activeView3D.Id))
            {
                _currentExportedViewData = _cameraExporter.ExportView(activeView3D);
            }
        }
    }
}
