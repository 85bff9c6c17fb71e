using System.Linq;
using Autodesk.Revit.DB.Events;

namespace Eltador.Revit.Plugin.Views
{
    public partial class RevitLiveCameraObserver
    {
        /// <summary>
        /// A live camera instance deleted in Revit (by the user or an undo) is forgotten, so Idling stops
        /// writing to it until the rendering state creates a new one.
        /// </summary>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (_cameraInstance != null && e.GetDeletedElementIds().Contains(_cameraInstance.Id))
            {
                _cameraInstance = null;
                _lastCamera = null;
            }
        }
    }
}
