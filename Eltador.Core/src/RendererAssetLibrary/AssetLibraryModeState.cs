/*
 * Application mode for the asset library GUI. It is offered only when the base state allows it,
 * the HMD is off and CAD is not blocking live updates. Enabling forces live updates on and puts
 * the renderer into scene interaction mode, and disabling undoes both and clears asset mouse
 * entities. If the renderer stops while the mode is on, the same cleanup runs without the API and
 * the mode state is reset.
 */
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.WorldTransfer;
using System;
using System.ComponentModel;

namespace Eltador.RendererAssetLibrary
{
    public class AssetLibraryModeState : BaseApplicationModeState
    {
        private readonly IEltadorInstance _eltadorInstance;
        private readonly IHmdState _hmdState;
        private readonly ILiveUpdatesState _liveUpdatesState;
        private readonly IAssetMouseState _assetMouseState;

        public override GuiMode GuiMode => Eltador.GuiMode.AssetLibrary;

        public override bool IsAvailable => base.IsAvailable &&
            !_hmdState.IsEnabled &&
            !_liveUpdatesState.AreLiveUpdatesBlockedByCad;

        public AssetLibraryModeState(
            IEltadorInstance instance,
            IRendererActiveDocumentObserver rendererActiveDocumentObserver,
            IHmdState hmdState,
            ILiveUpdatesState liveUpdatesState,
            IAssetMouseState assetMouseState) 
            : base(rendererActiveDocumentObserver)
        {
            _eltadorInstance = instance;
            // Registered through a weak handler so the renderer instance does not keep this state
            // alive.
            _eltadorInstance.AddStoppedWeakEventHandler(EltadorInstance_OnStopped);
            _hmdState = hmdState;
            _liveUpdatesState = liveUpdatesState;
            _assetMouseState = assetMouseState;

            // An empty property name subscribes to every property change; each one re-raises
            // IsAvailable.
            PropertyChangedEventManager.AddHandler(rendererActiveDocumentObserver, OnAvailabilityChanged, string.Empty);
            PropertyChangedEventManager.AddHandler(_hmdState, OnAvailabilityChanged, string.Empty);
        }

        private void EltadorInstance_OnStopped(object sender, EventArgs e)
        {
            // The renderer is gone, so interaction mode is not left through the API; only local
            // state is cleaned up.
            if (IsEnabled)
            {
                _liveUpdatesState.StopEnforcedLiveUpdates();
                _assetMouseState.ClearAllEntities();
                ResetState();
            }
        }

        private void OnAvailabilityChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsAvailable));
        }

        protected override bool OnTryEnable()
        {
            // Checked first, so no API scope is opened when CAD is blocking live updates.
            if (_liveUpdatesState.AreLiveUpdatesBlockedByCad)
            {
                return false;
            }

            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                IEltadorInteractionApi interactionApi;
                if (!apiScope.TryGetInteractionApi(out interactionApi))
                {
                    return false;
                }

                // Live updates are forced only after the interaction API is confirmed, so a failed
                // enable leaves them unchanged.
                _liveUpdatesState.StartEnforcedLiveUpdates();

                interactionApi.EnterSceneInteractionMode();

                return true;
            }
        }

        protected override bool OnTryDisable()
        {
            using (var apiScope = _eltadorInstance.BeginApiScope())
            {
                IEltadorInteractionApi interactionApi;
                if (!apiScope.TryGetInteractionApi(out interactionApi))
                {
                    // Returning false leaves the mode on and live updates forced when the API
                    // can't be reached.
                    return false;
                }

                _liveUpdatesState.StopEnforcedLiveUpdates();
                _assetMouseState.ClearAllEntities();

                interactionApi.LeaveSceneInteractionMode();

                return true;
            }
        }
    }
}
