/*
 * Tracks what was last selected and last hovered in the renderer, for geometry entities and
 * annotations, and re-raises each change as events. Renderer callbacks are registered when the
 * renderer starts and disposed when it stops. Each callback first stores its event, which updates
 * LastSelectionEvent or LastHoverEvent and notifies the derived instance and annotation
 * properties, then raises SelectionChanged and the event for its own kind. Exceptions in this
 * chain are logged and not passed back to the renderer.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public class SelectionState : ObservableObject, ISelectionState
    {
        private readonly ILogger _logger;
        private IDisposable _entitySubscription;
        private IDisposable _annotationSubscription;

        public event EventHandler<SelectionEventArgs> SelectionChanged;
        public event EventHandler<AnnotationSelectionEventArgs> AnnotationSelectionChanged;
        public event EventHandler<EntitySelectionEventArgs> GeometrySelectionChanged;

        /// <summary>
        /// Holds the latest SELECTED or DESELECTED event of either kind, so a deselection replaces
        /// an earlier selection.
        /// </summary>
        private SelectionEventArgs _lastSelectionEvent;

        public SelectionEventArgs LastSelectionEvent
        {
            get => _lastSelectionEvent;
            private set
            {
                // The derived id properties are notified only when a different event object is
                // stored.
                if (SetProperty(ref _lastSelectionEvent, value))
                {
                    RaisePropertyChanged(nameof(SelectedInstance));
                    RaisePropertyChanged(nameof(SelectedAnnotation));
                }
            }
        }

        private SelectionEventArgs _lastHoverEvent;

        public SelectionEventArgs LastHoverEvent
        {
            get => _lastHoverEvent;
            private set
            {
                if (SetProperty(ref _lastHoverEvent, value))
                {
                    RaisePropertyChanged(nameof(HoveredInstance));
                    RaisePropertyChanged(nameof(HoveredAnnotation));
                }
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public RendererInstanceId? SelectedInstance => GetEntityInState(LastSelectionEvent, SelectionStatusChange.SELECTED);
        public RendererInstanceId? HoveredInstance => GetEntityInState(LastHoverEvent, SelectionStatusChange.HOVERED);

        /// <summary>
        /// Returns an id only when the stored event is an entity event whose status equals the
        /// requested one and whose instance has a value; for example after a DESELECTED entity
        /// event or any annotation event, SelectedInstance is null.
        /// </summary>
        private static RendererInstanceId? GetEntityInState(SelectionEventArgs e, SelectionStatusChange status)
        {
            if (e is EntitySelectionEventArgs entitySelectionEventArgs &&
                entitySelectionEventArgs.StatusChange == status &&
                entitySelectionEventArgs.SelectedInstance.HasValue)
            {
                return entitySelectionEventArgs.SelectedInstance;
            }

            return null;
        }

        public int? SelectedAnnotation => GetAnnotationInState(LastSelectionEvent, SelectionStatusChange.SELECTED);

        public int? HoveredAnnotation => GetAnnotationInState(LastHoverEvent, SelectionStatusChange.HOVERED);

        /// <summary>
        /// An annotation id of 0 counts as no annotation and gives null, the same as a status
        /// mismatch.
        /// </summary>
        private static int? GetAnnotationInState(SelectionEventArgs e, SelectionStatusChange status)
        {
            if (e is AnnotationSelectionEventArgs annotationSelectionEventArgs &&
                annotationSelectionEventArgs.StatusChange == status &&
                annotationSelectionEventArgs.AnnotationId != 0)
            {
                return annotationSelectionEventArgs.AnnotationId;
            }

            return null;
        }

        public SelectionState(IEltadorInstance instance, ILogger logger)
        {
            instance.EltadorStarted += OnEltadorStarted;
            instance.EltadorStopped += OnEltadorStopped;
            _logger = logger;

            //To get the current selection when Eltador is already running, our state would need to query the Selected Instance from Eltador.
            //We can't query for the current selection, so we need to be around at startup to register our listener.
            if (instance.IsRunning)
            {
                _logger.LogDebug("We can't query for the current selection, so we need to be around at startup to register our listener.");
            }
        }

        private void OnEltadorStarted(object sender, EventArgs e)
        {
            // The sender is cast to IEltadorInstance, so this handler must be subscribed only to
            // renderer instance events.
            using (var scope = (((IEltadorInstance) sender)).BeginApiScope())
            {
                // Each API is optional; a missing one leaves its subscription null, which the stop
                // handler accepts.
                if (scope.TryGetSelectionApi(out var selectionApi))
                {
                    selectionApi.RegisterEntitySelectionStatusChangeCallback(OnEntitySelectionStatusChanged, out _entitySubscription);
                }

                if (scope.TryGetAnnotationApi(out var annotationApi))
                {
                    annotationApi.RegisterAnnotationSelectionChangedCallback(OnAnnotationSelectionStatusChanged, out _annotationSubscription);
                }
            }
        }

        private void OnEltadorStopped(object sender, EventArgs e)
        {
            // Handles are set to null after disposal so a second stop does not dispose them again.
            _entitySubscription?.Dispose();
            _entitySubscription = null;
            _annotationSubscription?.Dispose();
            _annotationSubscription = null;
        }

        private void OnEntitySelectionStatusChanged(Int32 modelId, Int32 instanceId, EntitySelectionTargetType selectionTargetType, SelectionStatusChange statusChange, GlmSharp.vec3 worldspacePosition)
        {
            try
            {
                var e = new EntitySelectionEventArgs(modelId, instanceId, selectionTargetType, statusChange, worldspacePosition);
                // The event is stored before any event is raised, so handlers already see the
                // updated Last* properties.
                StoreEvent(e);
                SelectionChanged?.Invoke(this, e);
                // Targets other than GEOMETRY throw after the event was stored and
                // SelectionChanged raised; the catch below logs it, so only
                // GeometrySelectionChanged is skipped.
                if (selectionTargetType == EntitySelectionTargetType.GEOMETRY)
                {
                    GeometrySelectionChanged?.Invoke(this, e);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                // Errors, including exceptions thrown by subscribers, are logged here instead of
                // reaching the renderer's callback.
                _logger.LogException(ex, "Error while handling entity selection status change");
            }
        }

        private void OnAnnotationSelectionStatusChanged(int annotationId, SelectionStatusChange statusChange)
        {
            try
            {
                var e = new AnnotationSelectionEventArgs(annotationId, statusChange);
                StoreEvent(e);
                SelectionChanged?.Invoke(this, e);
                AnnotationSelectionChanged?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Error while handling annotation selection status change");
            }
        }

        /// <summary>
        /// Store the last hover/pick event
        /// </summary>
        /// <param name="e">event to store</param>
        private void StoreEvent(SelectionEventArgs e)
        {
            // Hover goes to LastHoverEvent, SELECTED and DESELECTED both replace
            // LastSelectionEvent, and any other status throws, which the calling callback catches
            // and logs.
            switch (e.StatusChange)
            {
                case SelectionStatusChange.HOVERED:
                    LastHoverEvent = e;
                    break;
                case SelectionStatusChange.SELECTED:
                    LastSelectionEvent = e;
                    break;
                case SelectionStatusChange.DESELECTED:
                    LastSelectionEvent = e;
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
