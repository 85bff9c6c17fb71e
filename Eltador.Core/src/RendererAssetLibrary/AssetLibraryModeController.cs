/*
 * Each time the renderer starts, this looks up the interaction and placeholder APIs and registers
 * callbacks for geometry and placeholder mouse interaction in the asset entity group, for
 * placeholder transforms and transformation status, and for area selection state and changes. Each
 * registration hands back a disposable context; the six contexts are kept together, and the
 * previous set is disposed after every registration attempt. Renderer callbacks are re-raised as
 * events through the UI dispatcher's InvokeAsync. Mouse interaction is dropped unless the lazily
 * resolved mode state is enabled, while placeholder and area-selection callbacks are forwarded
 * whatever the mode.
 */
using Eltador.Execution;
using Eltador.Renderer;
using Eltador.RendererApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.RendererAssetLibrary
{
    /// <summary>
    /// Forwards renderer interaction callbacks to UI-thread events; asset mouse events are
    /// forwarded only while the mode is enabled.
    /// </summary>
    public class AssetLibraryModeController
    {
        /// <summary>
        /// Starts empty so the first registration has nothing to dispose.
        /// </summary>
        private IEnumerable<IDisposable> _subscriptionContexts = Enumerable.Empty<IDisposable>();
        private readonly IEltadorInstance _eltadorInstance;
        private readonly IEltadorUiDispatcher _uiDispatcher;
        /// <summary>
        /// Resolved lazily, so its Value is first read by the first mouse callback, not during
        /// construction.
        /// </summary>
        private readonly Lazy<AssetLibraryModeState> _assetLibraryModeState;

        /// <summary>
        /// Raised on the UI thread for geometry and placeholder interactions in the asset entity
        /// group, and only while the mode is enabled.
        /// </summary>
        public event EventHandler<EntityMouseInteractionEventArgs> AssetMouseInteraction;

        public event EventHandler<PlaceholderTransformedEventArgs> PlaceholderTransformed;

        public event EventHandler<PlaceholderTransformationStatusChangedEventArgs> PlaceholderTransformationStatusChanged;

        public event EventHandler<SelectedAreaStateChangedEventArgs> SelectedAreaStateChanged;

        public event EventHandler SelectedAreaChanged;

        /// <summary>
        /// The constructor only stores its dependencies and hooks the start event; no renderer API
        /// is called until the renderer starts.
        /// </summary>
        public AssetLibraryModeController(
            IEltadorInstance eltadorInstance,
            IEltadorUiDispatcher uiDispatcher,
            Lazy<AssetLibraryModeState> assetLibraryModeState)
        {
            _eltadorInstance = eltadorInstance;
            _uiDispatcher = uiDispatcher;
            _assetLibraryModeState = assetLibraryModeState;

            // Callbacks are registered again on every renderer start, since earlier registrations
            // belong to a previous session.
            _eltadorInstance.EltadorStarted += (a, b) => Register();
        }

        /// <summary>
        /// Runs from the EltadorStarted handler. If either API lookup fails, no callbacks are
        /// registered and no exception is thrown.
        /// </summary>
        private void Register()
        {
            using (IEltadorApiScope apiScope = _eltadorInstance.BeginApiScope())
            {
                // Old contexts are disposed only after the new ones are set, so a failed API
                // lookup still drops the stale subscriptions but keeps the previous reference.
                IEnumerable<IDisposable> existingContexts = _subscriptionContexts;

                IEltadorInteractionApi interactionApi;
                IEltadorPlaceholderApi placeholderApi;
                if (apiScope.TryGetInteractionApi(out interactionApi) &&
                    apiScope.TryGetPlaceholderApi(out placeholderApi))
                {
                    IDisposable modelHighlightContext;
                    // Geometry and placeholder entities share OnEntityMouseOver; the entity type
                    // passed back to it tells them apart in the RendererInstanceId it builds.
                    interactionApi.SetOnEntityInteractionCallback(SceneEntityType.GEOMETRY,
                        RendererAssetWorldState.EntityGroupId,
                        uint.MaxValue,
                        OnEntityMouseOver,
                        out modelHighlightContext);
                    IDisposable placeholderHighlightContext;
                    interactionApi.SetOnEntityInteractionCallback(SceneEntityType.PLACEHOLDER,
                        RendererAssetWorldState.EntityGroupId,
                        uint.MaxValue,
                        OnEntityMouseOver,
                        out placeholderHighlightContext);

                    placeholderApi.SetMinimalPlaceholderScale(0.01f);
                    IDisposable placeholderTransformedContext;
                    placeholderApi.SetOnPlaceholderTransformedCallback(OnPlaceholderTransformed, 
                        out placeholderTransformedContext);
                    IDisposable placeholderTransformationStatus;
                    placeholderApi.SetOnPlaceholderTransformationStatusChangedCallback(OnPlaceholderTransformationStatusChanged, 
                        out placeholderTransformationStatus);
                    IDisposable areaSelectionContext;
                    interactionApi.SetOnAreaSelectionStateChangedCallback(OnAreaSelectionStateChanged,
                        out areaSelectionContext);
                    IDisposable selectedAreaChangedContext;
                    interactionApi.SetOnAreaSelectionChangedCallback(OnAreaSelectionChanged,
                        out selectedAreaChangedContext);

                    // Nothing reads this array except the disposal loop of the next Register call.
                    _subscriptionContexts = new IDisposable[]
                    {
                        modelHighlightContext,
                        placeholderHighlightContext,
                        placeholderTransformedContext,
                        placeholderTransformationStatus,
                        areaSelectionContext,
                        selectedAreaChangedContext
                    };
                }

                // On the first start this is the empty sequence from the field initializer, so the
                // loop does nothing.
                foreach (var context in existingContexts)
                {
                    context.Dispose();
                }
            }
        }

        private void OnEntityMouseOver(SceneEntityType entityType,
            uint modelId,
            uint instanceId,
            EntityInteractionEventKind action,
            ref EltadorAPI.EntityMouseInteractionParams interactionParams)
        {
            // The mode is checked on every callback, so switching it on or off takes effect at
            // once without registering again.
            if (!_assetLibraryModeState.Value.IsEnabled)
            {
                return;
            }

            // Interaction params are passed by ref and only kept for Held events; the copy lets
            // them outlive the callback when handled later on the UI thread.
            var paramsCopy = action == EntityInteractionEventKind.CLICKED ? interactionParams : default;
            // Renderer callbacks arrive off the UI thread; each event is queued onto the
            // dispatcher instead of raised inline.
            _uiDispatcher.InvokeAsync(() =>
            {
                // paramsCopy holds the real params only for CLICKED; every other action kind
                // passes a default value. The lambda captures the copy because C# lambdas cannot
                // capture a ref parameter.
                AssetMouseInteraction?.Invoke(this, new EntityMouseInteractionEventArgs(new RendererInstanceId(modelId, instanceId, entityType), action, paramsCopy));
            });
        }

        /// <summary>
        /// Placeholder ids are wrapped with SceneEntityType.PLACEHOLDER, so handlers get the same
        /// RendererInstanceId shape as mouse events.
        /// </summary>
        private void OnPlaceholderTransformed(uint placeholderId, uint instanceId, GlmSharp.mat4 transformation)
        {
            // Unlike mouse interaction, this is forwarded whether or not the mode is enabled.
            _uiDispatcher.InvokeAsync(() =>
            {
                PlaceholderTransformed?.Invoke(this, new PlaceholderTransformedEventArgs(new RendererInstanceId(placeholderId, instanceId, SceneEntityType.PLACEHOLDER), transformation));
            });
        }

        private void OnPlaceholderTransformationStatusChanged(uint placeholderId, uint instanceId, EltadorAPI.PlaceholderTransformationOperationChange newStatus)
        {
            _uiDispatcher.InvokeAsync(() =>
            {
                PlaceholderTransformationStatusChanged?.Invoke(this, new PlaceholderTransformationStatusChangedEventArgs(new RendererInstanceId(placeholderId, instanceId, SceneEntityType.PLACEHOLDER), newStatus));
            });
        }

        /// <summary>
        /// The lambda captures isActive by value, so the queued event carries the value from the
        /// moment of the callback, even if the state changes again before the dispatcher runs it.
        /// </summary>
        private void OnAreaSelectionStateChanged(bool isActive)
        {
            _uiDispatcher.InvokeAsync(() =>
            {
                SelectedAreaStateChanged?.Invoke(this, new SelectedAreaStateChangedEventArgs(isActive));
            });
        }

        private void OnAreaSelectionChanged()
        {
            _uiDispatcher.InvokeAsync(() =>
            {
                // No data is attached, only the notice that the selected area changed.
                SelectedAreaChanged?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
