/*
 * Application-mode state for the view-management GUI mode. It is available only when the base
 * state allows it and no view export is running. It raises a change of IsAvailable whenever the
 * rendered-document observer reports any property change or the export manager's
 * IsExportInProgress changes. It resets its state when the instance stops.
 */
using System.ComponentModel;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.ViewManagement
{
    public class ViewManagementModeState : BaseApplicationModeState
    {
        private readonly IViewExportManager _viewExportManager;

        public override GuiMode GuiMode => GuiMode.ViewManagement;

        /// <summary>
        /// This value is computed on every read, so listeners only learn about changes through the
        /// notifications raised below.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable && !_viewExportManager.IsExportInProgress;

        public ViewManagementModeState(
            IEltadorInstance instance,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            IViewExportManager viewExportManager)
            : base(rendererActiveDocumentObserver)
        {
            instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped);
            _viewExportManager = viewExportManager;

            // An empty property name subscribes to every property change, and the weak event
            // manager keeps the observer from holding this state alive.
            PropertyChangedEventManager.AddHandler(rendererActiveDocumentObserver, RendererActiveDocumentObserver_OnPropertyChanged,
                string.Empty);
            PropertyChangedEventManager.AddHandler(viewExportManager, ViewExportManager_OnIsExportInProgressChanged,
                nameof(IViewExportManager.IsExportInProgress));
        }

        private void EltadorInstance_OnStopped(object sender, System.EventArgs e)
        {
            ResetState();
        }

        private void RendererActiveDocumentObserver_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        private void ViewExportManager_OnIsExportInProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }
    }
}
