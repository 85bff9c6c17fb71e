/*
 * Tracks which renderer instances are hovered and selected in the asset library view, and keeps
 * their colour highlights and the hover tooltip in step with those two sets. Mouse events from the
 * mode controller are queued onto the UI dispatcher, where they change the hovered set or the
 * selection. Change notifications from both collections then set or remove a visual effect through
 * a short-lived renderer API scope. The interaction controller is attached afterwards by the
 * nested link class, and selectability checks read it. Selection edits run inside a counting
 * session, so SelectionChangeCompleted fires once when the outermost batch ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Eltador.Collections;
using Eltador.Execution;
using Eltador.ExtensionMethods;
using Eltador.Renderer;
using Eltador.RendererApi;
using GlmSharp;
using IEltadorApiScope = Eltador.RendererApi.IEltadorApiScope;
using Eltador.RendererAssetLibrary;

namespace Eltador.Gui.RendererAssetLibrary
{
    public class AssetMouseState : IAssetMouseState
    {
        /// <summary>
        /// Four translucent highlight colours shared by every instance of this class;
        /// UpdateVisualEffect picks one from hover state, selection state and selectability.
        /// </summary>
        private static readonly ColorEffect HoverEffectDefault;
        private static readonly ColorEffect HoverEffectReadonly;
        private static readonly ColorEffect HoverEffectSelected;
        private static readonly ColorEffect SelectedEffect;

        private readonly RendererAssetWorldState _rendererAssetWorldState;
        /// <summary>
        /// Not readonly because the link class assigns it after construction; it stays null until
        /// then.
        /// </summary>
        private RendererAssetInteractionController _rendererAssetInteractionController;
        private readonly IEltadorInstance _instance;
        private readonly IEltadorUiDispatcher _dispatcher;
        /// <summary>
        /// Hovered ids in the order the mouse entered them; the last one is treated as the current
        /// hover target for tooltips.
        /// </summary>
        private readonly ThreadSafeWriteAccessObservableCollection<RendererInstanceId> _hoveredEntities;
        private readonly ThreadSafeWriteAccessObservableCollection<RendererInstanceId> _selectedEntities;
        /// <summary>
        /// Nesting count of open SelectionChangeSession objects; the completion event fires only
        /// when it drops back to zero.
        /// </summary>
        private int _selectionChangeDepth;

        /// <summary>
        /// Read-only wrapper over _selectedEntities, so callers can observe the selection but
        /// change it only through this class's methods.
        /// </summary>
        public IReadOnlyObservableCollection<RendererInstanceId> SelectedEntities { get; }
        public event EventHandler SelectionChangeCompleted;

        /// <inheritdoc />
        public event EventHandler<TooltipChangedEventArgs> TooltipChanged;

        static AssetMouseState()
        {
            // Colours come from a shared WPF resource dictionary loaded by pack URI; the cast in
            // CreateColorEffect assumes each key holds a Color.
            var rendererColorResources = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Eltador.Core.Gui;component/SharedColors.xaml")
            };

            HoverEffectDefault = CreateColorEffect("PrimaryOrangeColorKey", rendererColorResources);
            HoverEffectReadonly = CreateColorEffect("SilverColorKey", rendererColorResources);
            HoverEffectSelected = CreateColorEffect("OrangeGradientEndKey", rendererColorResources);
            SelectedEffect = CreateColorEffect("OrangeGradientStartKey", rendererColorResources);

            ColorEffect CreateColorEffect(string key, ResourceDictionary resources)
            {
                var color = (System.Windows.Media.Color) resources[key];
                // Uses the scRGB channels and fixes alpha at 0.33 so the effect tints the
                // instance. For example, a colour with ScR 1, ScG 0.5 and ScB 0 becomes vec4(1,
                // 0.5, 0, 0.33).
                return new ColorEffect {Color = new vec4(color.ScR, color.ScG, color.ScB, 0.33f)};
            }
        }

        /// <summary>
        /// Used only for its constructor's side effects: creating one stores the interaction
        /// controller in the mouse state and subscribes it to tool changes and pending-change
        /// updates.
        /// </summary>
        public class LinkToRendererAssetInteractionController
        {
            public LinkToRendererAssetInteractionController(AssetMouseState assetMouseState,
                RendererAssetInteractionController rendererAssetInteractionController)
            {
                assetMouseState._rendererAssetInteractionController = rendererAssetInteractionController;
                rendererAssetInteractionController.PropertyChanged +=
                    assetMouseState.RendererAssetInteractionController_OnPropertyChanged;
                rendererAssetInteractionController.PendingChanges.CollectionChanged +=
                    assetMouseState.PendingChanges_CollectionChanged;
            }
        }

        public AssetMouseState(AssetLibraryModeController assetLibraryModeController,
            RendererAssetWorldState rendererAssetWorldState, IEltadorInstance instance,
            IEltadorUiDispatcher eltadorUiDispatcher)
        {
            assetLibraryModeController.AssetMouseInteraction += AssetLibraryModeController_OnAssetMouseInteraction;
            _rendererAssetWorldState = rendererAssetWorldState;
            _rendererAssetWorldState.ModelInstancesRemoved += RendererAssetWorldState_OnPlaceholderInstancesRemoved;
            _instance = instance;
            _dispatcher = eltadorUiDispatcher;
            // Both collections take the dispatcher and report to the same handler, so any add or
            // remove re-evaluates the effect of the affected ids.
            _hoveredEntities = new ThreadSafeWriteAccessObservableCollection<RendererInstanceId>(_dispatcher);
            _hoveredEntities.CollectionChanged += OnEntitiesCollectionChanged;
            _selectedEntities = new ThreadSafeWriteAccessObservableCollection<RendererInstanceId>(_dispatcher);
            SelectedEntities = new ReadOnlyObservableCollection<RendererInstanceId>(_selectedEntities);
            _selectedEntities.CollectionChanged += OnEntitiesCollectionChanged;
        }

        private void RendererAssetWorldState_OnPlaceholderInstancesRemoved(object sender,
            IEnumerable<RendererInstanceId> removedInstances)
        {
            // The removed ids are materialized into an array before being handed to the cleanup,
            // which iterates them inside a dispatcher call.
            CleanupVisualEffectEntities(removedInstances.ToArray());
        }

        /// <summary>
        /// Returns the most recently entered hovered id; with nothing hovered, the out value is
        /// default and the result is false.
        /// </summary>
        public bool TryGetLastHoveredEntity(out RendererInstanceId lastHoveredEntity)
        {
            if (_hoveredEntities.Count > 0)
            {
                lastHoveredEntity = _hoveredEntities.Last();
                return true;
            }

            lastHoveredEntity = default;
            return false;
        }

        /// <summary>
        /// Ignores ids that are already selected or that fail IsAssetSelectable, so this path never
        /// adds duplicates. The session raises SelectionChangeCompleted unless an outer session is
        /// still open.
        /// </summary>
        public void SelectEntity(RendererInstanceId id)
        {
            if (!_selectedEntities.Contains(id) && IsAssetSelectable(id))
            {
                using (new SelectionChangeSession(this))
                {
                    _selectedEntities.Add(id);
                }
            }
        }

        public void DeselectEntity(RendererInstanceId id)
        {
            if (_selectedEntities.Contains(id))
            {
                using (new SelectionChangeSession(this))
                {
                    _selectedEntities.Remove(id);
                }
            }
        }

        /// <summary>
        /// Runs asynchronously on the dispatcher, so the selection has not changed yet when this
        /// returns. Without Ctrl held, previously selected ids of the same entity type are dropped
        /// first while other types stay; with Ctrl, the new ids are added to the current selection.
        /// The nested SelectEntity sessions sit inside this one, so the completion event fires once
        /// at the end.
        /// </summary>
        public void SelectMultipleEntities(IEnumerable<ModelEntityId> entityIds, SceneEntityType entityType)
        {
            _dispatcher.InvokeAsync(() =>
            {
                using (new SelectionChangeSession(this))
                {
                    if (!IsMultiSelection)
                    {
                        // ToArray snapshots the matches, so removing from the collection does not
                        // disturb the enumeration.
                        foreach (RendererInstanceId entity in _selectedEntities
                                     .Where(id => id.Type == entityType)
                                     .ToArray())
                        {
                            _selectedEntities.Remove(entity);
                        }
                    }

                    foreach (ModelEntityId entity in entityIds)
                    {
                        SelectEntity(new RendererInstanceId(entity.ModelId, entity.InstanceId, entityType));
                    }
                }
            });
        }

        public void ClearHoveredEntities()
        {
            using (IEltadorApiScope api = _instance.BeginApiScope())
            {
                if (api.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
                {
                    // Effects are updated before Clear because the resulting Reset notification
                    // does not update effects; entities still selected keep the selection colour.
                    _hoveredEntities.ForEach(e =>
                    {
                        if (_selectedEntities.Contains(e))
                        {
                            interactionApi.SetVisualEffect(e, SelectedEffect);
                        }
                        else
                        {
                            interactionApi.RemoveVisualEffect(e);
                        }
                    });
                }

                // This Clear runs even when no interaction API is available, in which case effects
                // are left as they were.
                _hoveredEntities.Clear();
            }
        }

        /// <summary>
        /// Hides the tooltip, then removes the effect from every selected and hovered id before
        /// clearing. Both clears raise Reset, which OnEntitiesCollectionChanged ignores, and
        /// sharing one session gives a single completion event.
        /// </summary>
        public void ClearAllEntities()
        {
            TooltipChanged?.Invoke(this, new TooltipChangedEventArgs(null));
            using (IEltadorApiScope api = _instance.BeginApiScope())
            {
                if (api.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
                {
                    _selectedEntities.ForEach(id => interactionApi.RemoveVisualEffect(id));
                    _hoveredEntities.ForEach(id => interactionApi.RemoveVisualEffect(id));
                }

                using (new SelectionChangeSession(this))
                {
                    _selectedEntities.Clear();
                    _hoveredEntities.Clear();
                }
            }
        }

        /// <summary>
        /// An instance is selectable only when the world state does not mark it read-only and the
        /// interaction controller does not report it as modified elsewhere.
        /// </summary>
        public bool IsAssetSelectable(RendererInstanceId entity)
        {
            return !_rendererAssetWorldState.IsAssetInstanceReadOnly(entity) &&
                   !_rendererAssetInteractionController.IsInstancedAssetModifiedElsewhere(entity);
        }

        /// <summary>
        /// For Add, Remove and Replace, every old and new item is re-evaluated against the current
        /// hover and selection sets, so an id leaving one set keeps the effect of the other. Move
        /// changes no membership and Reset carries no items, so both are skipped; the clearing
        /// methods handle effects themselves.
        /// </summary>
        private void OnEntitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!AreVisualEffectsSupported)
            {
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    // A fresh API scope is opened for each notification; if the interaction API is
                    // unavailable, the collection change stands without any effect update.
                    using (IEltadorApiScope api = _instance.BeginApiScope())
                    {
                        if (api.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
                        {
                            UpdateEffect(e.OldItems);
                            UpdateEffect(e.NewItems);
                        }

                        void UpdateEffect(IList entityList)
                        {
                            if (entityList == null)
                            {
                                return;
                            }

                            foreach (RendererInstanceId entity in entityList.Cast<RendererInstanceId>())
                            {
                                UpdateVisualEffect(entity, interactionApi);
                            }
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }


        /// <summary>
        /// A change to the controller's pending changes can make an instance modified elsewhere.
        /// Hovered ids are therefore repainted, possibly switching to the read-only hover colour,
        /// and the tooltip is refreshed for the last hovered id.
        /// </summary>
        private void PendingChanges_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!AreVisualEffectsSupported)
            {
                return;
            }

            using (IEltadorApiScope api = _instance.BeginApiScope())
            {
                if (_hoveredEntities.Any() && api.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
                {
                    foreach (RendererInstanceId entity in _hoveredEntities)
                    {
                        UpdateVisualEffect(entity, interactionApi);
                    }

                    UpdateTooltip(_hoveredEntities.Last());
                }

                // Only geometry entities are pruned: selected geometry that is no longer
                // selectable is removed, and the collection handler repaints it. Selected entities
                // of other types are kept.
                RendererInstanceId[] invalidSelectedEntities = _selectedEntities
                    .Where(entity => entity.Type == SceneEntityType.GEOMETRY && !IsAssetSelectable(entity))
                    .ToArray();
                if (invalidSelectedEntities.Any())
                {
                    using (new SelectionChangeSession(this))
                    {
                        foreach (RendererInstanceId entity in invalidSelectedEntities)
                        {
                            _selectedEntities.Remove(entity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selection colours override hover colours. Hovered and selectable gives
        /// HoverEffectDefault, and hovered but not selectable gives HoverEffectReadonly. Selected
        /// and hovered gives HoverEffectSelected, and selected only gives SelectedEffect. Neither
        /// leaves the effect null, which is still passed to SetVisualEffect.
        /// </summary>
        private void UpdateVisualEffect(RendererInstanceId entity, IEltadorInteractionApi api)
        {
            IVisualEffect effect = null;
            bool isHovered = _hoveredEntities.Contains(entity);
            bool isSelected = _selectedEntities.Contains(entity);
            if (isHovered)
            {
                effect = IsAssetSelectable(entity) ? HoverEffectDefault : HoverEffectReadonly;
            }

            if (isSelected)
            {
                effect = isHovered ? HoverEffectSelected : SelectedEffect;
            }

            api.SetVisualEffect(entity, effect);
        }

        /// <summary>
        /// Events whose model id is 0 are dropped before reaching the dispatcher. The rest are
        /// queued with InvokeAsync, so these collection and tooltip changes happen on the UI
        /// dispatcher.
        /// </summary>
        private void AssetLibraryModeController_OnAssetMouseInteraction(object sender, EntityMouseInteractionEventArgs e)
        {
            if (e.Entity.ModelId == 0)
            {
                return;
            }

            _dispatcher.InvokeAsync(() =>
            {
                switch (e.Action)
                {
                    case EntityInteractionEventKind.MOUSE_ENTERED:
                        _hoveredEntities.Add(e.Entity);
                        break;
                    case EntityInteractionEventKind.MOUSE_LEFT:
                        _hoveredEntities.Remove(e.Entity);
                        break;
                    case EntityInteractionEventKind.BEGIN_MOUSEOVER:
                        UpdateTooltip(e.Entity);
                        break;
                    case EntityInteractionEventKind.END_MOUSEOVER:
                        TooltipChanged?.Invoke(this, new TooltipChangedEventArgs(null));
                        break;
                    // Clicks on non-selectable instances are ignored; mouse buttons other than
                    // left and right do nothing.
                    case EntityInteractionEventKind.CLICKED:
                        if (!IsAssetSelectable(e.Entity))
                        {
                            break;
                        }

                        if (e.InteractionParams.ClickedMouseButtons == EltadorAPI.EntityMouseInteractionMouseButton.LEFT)
                        {
                            HandleEntityLeftClick(e.Entity);
                        }
                        else if (e.InteractionParams.ClickedMouseButtons == EltadorAPI.EntityMouseInteractionMouseButton.RIGHT)
                        {
                            HandleEntityRightClick(e.Entity);
                        }

                        break;
                }
            });
        }

        /// <summary>
        /// Read-only takes precedence over modified elsewhere when both apply; a selectable
        /// instance gets a null tooltip, which hides it.
        /// </summary>
        private void UpdateTooltip(RendererInstanceId entity)
        {
            if (_rendererAssetWorldState.IsAssetInstanceReadOnly(entity))
            {
                TooltipChanged?.Invoke(this,
                    new TooltipChangedEventArgs(Localization.Assets.Hover_ReadonlyAsset_Tooltip));
            }
            else if (_rendererAssetInteractionController.IsInstancedAssetModifiedElsewhere(entity))
            {
                TooltipChanged?.Invoke(this,
                    new TooltipChangedEventArgs(Localization.Assets.Hover_ModifiedElsewhere_Tooltip));
            }
            else
            {
                TooltipChanged?.Invoke(this, new TooltipChangedEventArgs(null));
            }
        }

        private void HandleEntityLeftClick(RendererInstanceId entity)
        {
            // Ctrl-click toggling is only allowed with the Selection tool; every other tool falls
            // back to single selection even with Ctrl held.
            bool isDefaultTool = _rendererAssetInteractionController.ActiveTool == AssetInteractionTool.Selection;
            // The session wraps both branches, so a click that removes several ids and adds one
            // still raises a single completion event.
            using (new SelectionChangeSession(this))
            {
                if (isDefaultTool && IsMultiSelection)
                {
                    HandleMultiSelectionClick(entity);
                }
                else
                {
                    HandleSingleSelectionClick(entity);
                }
            }
        }

        /// <summary>
        /// Leaves a selection that already contains the id untouched. Otherwise it replaces the
        /// selection with just this id, removing entries one at a time so each removal raises its
        /// own Remove notification and effect update.
        /// </summary>
        private void HandleEntityRightClick(RendererInstanceId entity)
        {
            if (_selectedEntities.Contains(entity))
            {
                return;
            }

            using (new SelectionChangeSession(this))
            {
                while (_selectedEntities.Count > 0)
                {
                    _selectedEntities.RemoveAt(0);
                }

                _selectedEntities.Add(entity);
            }
        }

        /// <summary>
        /// Ctrl-click toggle: the id is added when absent and removed when present, leaving the
        /// other selected ids alone.
        /// </summary>
        private void HandleMultiSelectionClick(RendererInstanceId entity)
        {
            if (_selectedEntities.Contains(entity))
            {
                _selectedEntities.Remove(entity);
            }
            else
            {
                _selectedEntities.Add(entity);
            }
        }

        /// <summary>
        /// Clicking the only selected id deselects it; any other click ends with exactly that id
        /// selected. For example, with {A, B} selected, clicking A removes both and re-adds A,
        /// giving {A}.
        /// </summary>
        private void HandleSingleSelectionClick(RendererInstanceId entity)
        {
            if (_selectedEntities.Contains(entity) && _selectedEntities.Count == 1)
            {
                _selectedEntities.Remove(entity);
            }
            else
            {
                while (_selectedEntities.Count > 0)
                {
                    // Repeated RemoveAt(0) is used instead of Clear because Clear raises Reset,
                    // which the handler skips, leaving stale effects.
                    _selectedEntities.RemoveAt(0);
                }

                _selectedEntities.Add(entity);
            }
        }

        /// <summary>
        /// Switching to Selection keeps the current selection, switching to SingleAssetPlacement
        /// trims it to the most recent id, and any other tool leaves it unchanged.
        /// </summary>
        private void RendererAssetInteractionController_OnPropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_rendererAssetInteractionController.ActiveTool))
            {
                switch (_rendererAssetInteractionController.ActiveTool)
                {
                    case AssetInteractionTool.Selection:
                        //Keep all selections
                        break;
                    case AssetInteractionTool.SingleAssetPlacement:
                        //Only keep the last selection
                        LimitSelectedEntitiesToLast();
                        break;
                }
            }
        }

        /// <summary>
        /// Removes all but the last element; for example, {A, B, C} keeps only C. With an empty
        /// selection, Take(-1) yields nothing, so nothing changes.
        /// </summary>
        private void LimitSelectedEntitiesToLast()
        {
            using (new SelectionChangeSession(this))
            {
                foreach (RendererInstanceId instance in _selectedEntities.Take(_selectedEntities.Count - 1).ToArray())
                {
                    _selectedEntities.Remove(instance);
                }
            }
        }

        /// <summary>
        /// Runs when the world state removes instances and returns early when nothing is hovered or
        /// selected. The removal runs synchronously on the dispatcher inside a session, so effects
        /// are updated and one completion event fires after it.
        /// </summary>
        private void CleanupVisualEffectEntities(params RendererInstanceId[] removedInstances)
        {
            if (!_hoveredEntities.Any() && !_selectedEntities.Any())
            {
                return;
            }

            using (new SelectionChangeSession(this))
            {
                _dispatcher.Invoke(() =>
                {
                    foreach (RendererInstanceId removedInstance in removedInstances)
                    {
                        _hoveredEntities.Remove(removedInstance);
                        _selectedEntities.Remove(removedInstance);
                    }
                });
            }
        }

        /// <summary>
        /// Repaints each hovered or selected id once, since Union drops duplicates. The Union is
        /// deferred and is evaluated twice: once by Any and again by ForEach.
        /// </summary>
        public void ReapplyVisualEffects()
        {
            if (!AreVisualEffectsSupported)
            {
                return;
            }

            var visualizedEntities = _hoveredEntities.Union(_selectedEntities);

            if (!visualizedEntities.Any())
            {
                return;
            }

            using (IEltadorApiScope api = _instance.BeginApiScope())
            {
                if (api.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
                {
                    visualizedEntities.ForEach(e => UpdateVisualEffect(e, interactionApi));
                }
            }
        }
        /// <summary>
        /// Every tool of the interaction controller shows hover and selection effects.
        /// </summary>
        private bool AreVisualEffectsSupported => true;
        /// <summary>
        /// Reads the WPF keyboard state at the moment of the call. For queued handlers, this
        /// reflects whether Ctrl is held when the handler runs, not when the event was raised.
        /// </summary>
        private bool IsMultiSelection => Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

        /// <summary>
        /// Disposable batch marker. Nested sessions share the owner's counter, Interlocked keeps
        /// the count atomic, and only the Dispose that brings it back to zero raises
        /// SelectionChangeCompleted.
        /// </summary>
        private sealed class SelectionChangeSession : IDisposable
        {
            private readonly AssetMouseState _owner;

            public SelectionChangeSession(AssetMouseState owner)
            {
                _owner = owner;
                Interlocked.Increment(ref _owner._selectionChangeDepth);
            }

            public void Dispose()
            {
                if (Interlocked.Decrement(ref _owner._selectionChangeDepth) == 0)
                {
                    _owner.SelectionChangeCompleted?.Invoke(_owner, EventArgs.Empty);
                }
            }
        }
    }
}
