/*
 * A view export manager that always reports no export or camera update in progress, and throws
 * NotSupportedException from both export methods. Those properties are constant, so they never
 * change and raise no property-change notification.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Views;
using Eltador.Renderer;
using Eltador.ViewManagement;

namespace Eltador.Host
{
    public class StandaloneViewExportManager: ObservableObject, IViewExportManager
    {
        public bool IsExportInProgress => false;
        public bool IsCameraUpdateInProgress => false;
        public Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view)
        {
           throw new NotSupportedException();
        }

        public Task ExportViewAsync(ICadView view)
        {
            throw new NotSupportedException();
        }
    }
}
