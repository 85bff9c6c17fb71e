/*
 * Controls the collaboration GUI mode. The mode is offered only while the base state allows it, no
 * view export is running and the HMD is off. It raises IsAvailable whenever any of these inputs
 * changes. Enabling or disabling the mode switches the renderer's selection mode through an API
 * scope, and when the instance stops the state is reset.
 */
using System;
using System.ComponentModel;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewManagement;

namespace Eltador.Collaboration
{
    public class CollaborationModeState : BaseApplicationModeState, IApplicationModeState
    {
        public override GuiMode GuiMode => GuiMode.Collaboration;

        /// <summary>
        /// Example: with the base available and no export running, turning the HMD on makes this
        /// false.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable && !_viewExportManager.IsExportInProgress && !_hmdState.IsEnabled;

        private readonly IEltadorInstance _instance;
        private readonly IHmdState _hmdState;
        private readonly IViewExportManager _viewExportManager;

        public CollaborationModeState(IEltadorInstance instance,
                                      IHmdState hmdState,
                                      IRendererActiveDocumentObserver rendererActiveDocumentObserver,
                                      IViewExportManager viewExportManager)
            : base(rendererActiveDocumentObserver)
        {
            _instance = instance;
            _hmdState = hmdState;
            _viewExportManager = viewExportManager;

            // These subscriptions go through weak event managers, so they do not keep this object
            // alive through the sources.
            _instance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped);
            PropertyChangedEventManager.AddHandler(hmdState, HmdState_OnIsEnabledChanged, nameof(IHmdState.IsEnabled));
            // An empty property name subscribes to every property change of the observer.
            PropertyChangedEventManager.AddHandler(rendererActiveDocumentObserver, RendererActiveDocumentObserver_OnPropertyChanged, string.Empty);
            PropertyChangedEventManager.AddHandler(viewExportManager, ViewExportManager_OnIsExportInProgressChanged, nameof(IViewExportManager.IsExportInProgress));
        }

        private void EltadorInstance_OnStopped(object sender, EventArgs e)
        {
            ResetState();
        }

        private void HmdState_OnIsEnabledChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        private void RendererActiveDocumentObserver_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        private void ViewExportManager_OnIsExportInProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        protected override bool OnTryEnable()
        {
            return TrySetIsEnabledState(true);
        }

        protected override bool OnTryDisable()
        {
            return TrySetIsEnabledState(false);
        }

        /// <summary>
        /// Fails when no selection API is available or the call returns GENERIC_ERROR; any other
        /// result counts as success. The scope is disposed before returning in every case.
        /// </summary>
        private bool TrySetIsEnabledState(bool enabled)
        {
            using(var apiScope = _instance.BeginApiScope())
            {
                if(!apiScope.TryGetSelectionApi(out var selectionApi))
                {
                    return false;
                }

                if(selectionApi.SetSelectionModeEnabled(enabled) == EltadorResult.GENERIC_ERROR)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
