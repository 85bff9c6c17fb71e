/*
 * Keeps the GUI's view of the renderer asset selection. It mirrors the mouse state's selected
 * entity IDs as instance view models, groups them by VariantId through a WPF collection view, and
 * wraps each group in a group view model that loads asset details through
 * InitializeAssetViewModelAsync. Details are fetched once per variant id and source and cached as
 * tasks. All queries share one cancellation source that Dispose cancels, and a count of running
 * queries decides who disposes that source. One optional group editor lives in ActiveGroup, and
 * the deselect, delete and reset calls forward to the mouse state, the context menu behavior or
 * the interaction controller.
 */
using Eltador.Assets;
using Eltador.AssetsModernApi;
using Eltador.Cad.Assets;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.Gui.Assets;
using Eltador.RendererAssetLibrary;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.Gui.RendererAssetLibrary
{
    public sealed class AssetSelectionViewModel : ObservableObject, IDisposable
    {
        private readonly IAssetMouseState _assetMouseState;
        private readonly IAssetQueryExecutor _assetQueryExecutor;
        private readonly IRendererAssetInteractionController _rendererAssetInteractionController;
        private readonly IAssetContextMenuBehavior _assetContextMenuBehavior;
        private readonly IAssetLibrarySourceState _assetLibrarySourceState;
        private readonly IRendererAssetWorldState _rendererAssetWorldState;
        private readonly AssetCustomizationsViewModelFactory _assetCustomizationsViewModelFactory;
        private readonly IAssetDefinitionLoader _legacyAssetLoader;
        private readonly AssetViewModelFactory _assetViewModelFactory;
        /// <summary>
        /// Stores tasks rather than results, so requests for the same key share one query while it
        /// runs. Nothing removes an entry except Dispose, so a faulted or cancelled task stays
        /// cached. ConcurrentDictionary.GetOrAdd may still run the factory more than once when two
        /// callers race on a new key.
        /// </summary>
        private readonly ConcurrentDictionary<(Guid, AssetSourceType), Task<AssetViewModel>> _assetQueryCache = new ConcurrentDictionary<(Guid, AssetSourceType), Task<AssetViewModel>>();
        /// <summary>
        /// Shared by every query. Dispose cancels it, and whichever side sees zero running queries
        /// after cancellation disposes it: Dispose itself or the finally block of the last query to
        /// finish.
        /// </summary>
        private readonly CancellationTokenSource _queryCancel = new CancellationTokenSource();
        private readonly Collections.TransformingObservableCollection<AssetInstanceViewModel, RendererInstanceId> _selectedAssets;
        private readonly Collections.TransformingObservableCollection<AssetInstanceGroupViewModel, object> _selectedAssetGroups;
        private bool _disposed = false;
        /// <summary>
        /// Number of queries between their increment and decrement, changed only through
        /// Interlocked.
        /// </summary>
        private int _queries = 0;
        private AssetInstanceGroupEditingViewModel _activeGroup;

        public Collections.IReadOnlyObservableCollection<AssetInstanceViewModel> SelectedAssets { get; }
        public Collections.IReadOnlyObservableCollection<AssetInstanceGroupViewModel> SelectedAssetGroups { get; }

        /// <summary>
        /// Raised again from SelectedAssets_CollectionChanged and when the controller's ActiveTool
        /// changes, so bindings refresh on both inputs.
        /// </summary>
        public bool CanModifySelection => SelectedAssets.Count > 0 && _rendererAssetInteractionController.ActiveTool == AssetInteractionTool.Selection;

        public AssetInstanceGroupEditingViewModel ActiveGroup
        {
            get => _activeGroup;
            private set
            {
                // The previous editor is disposed before the new one is stored. Assigning the
                // current instance again leaves it alive, and assigning null closes the current
                // editor.
                if (_activeGroup != value)
                {
                    _activeGroup?.Dispose();
                }

                SetProperty(ref _activeGroup, value);
            }
        }

        public AssetSelectionViewModel(
            IAssetMouseState assetMouseState,
            IAssetQueryExecutor assetQueryExecutor,
            IRendererAssetInteractionController rendererAssetInteractionController,
            IRendererAssetWorldState rendererAssetWorldState,
            IAssetContextMenuBehavior assetContextMenuBehavior,
            AssetViewModelFactory assetViewModelFactory,
            IAssetComponentResolver assetComponentResolver,
            IAssetLibrarySourceState assetLibrarySourceState,
            AssetCustomizationsViewModelFactory assetCustomizationsViewModelFactory)
        {
            _assetMouseState = assetMouseState;
            _assetQueryExecutor = assetQueryExecutor;
            _rendererAssetInteractionController = rendererAssetInteractionController;
            _assetLibrarySourceState = assetLibrarySourceState;
            _assetContextMenuBehavior = assetContextMenuBehavior;
            _assetViewModelFactory = assetViewModelFactory;
            _rendererAssetInteractionController.PropertyChanged += RendererAssetInteractionController_PropertyChanged;
            _rendererAssetWorldState = rendererAssetWorldState;
            _assetCustomizationsViewModelFactory = assetCustomizationsViewModelFactory;
            // The loader is resolved once for the LOCAL source. QueryAssetViewModelAsync uses it
            // for every non-Remote key, and also for Remote keys while legacy offline assets are
            // enabled.
            _legacyAssetLoader = assetComponentResolver.ResolveAssetDefinitionLoader(Eltador.Assets.AssetSourceType.LOCAL);

            // Each selected RendererInstanceId is projected through
            // TransformRendererInstanceToInstanceViewModel, which throws when a geometry ID has no
            // asset instance in the world state.
            _selectedAssets = Collections.TransformingObservableCollection<AssetInstanceViewModel, RendererInstanceId>.FromSource(_assetMouseState.SelectedEntities, TransformRendererInstanceToInstanceViewModel);
            SelectedAssets = new Collections.ReadOnlyObservableCollection<AssetInstanceViewModel>(_selectedAssets);
            SelectedAssets.CollectionChanged += SelectedAssets_CollectionChanged;

            // Grouping by VariantId turns, for example, selected instances of variants A, A and B
            // into two view groups, each wrapped as one AssetInstanceGroupViewModel. The dispose
            // callback releases group view models the collection drops.
            var view = CollectionViewSource.GetDefaultView(SelectedAssets);
            view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(AssetInstanceViewModel.VariantId)));
            _selectedAssetGroups = Collections.TransformingObservableCollection<AssetInstanceGroupViewModel, object>.FromSource(
                view.Groups,
                TransformCollectionViewGroupToGroupViewModel,
                group => group.Dispose());
            SelectedAssetGroups = new Collections.ReadOnlyObservableCollection<AssetInstanceGroupViewModel>(_selectedAssetGroups);
        }

        public void EditGroup(AssetInstanceGroupViewModel group)
        {
            // A null group, a group whose variant is unknown, or a non-editable group closes any
            // open editor instead of opening one.
            if (group?.Variant is null || !group.IsEditable)
            {
                ActiveGroup = null;
            }
            else
            {
                ActiveGroup = new AssetInstanceGroupEditingViewModel(group, this, _assetCustomizationsViewModelFactory, _rendererAssetInteractionController, _rendererAssetWorldState, _assetMouseState);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;

            // Cancelling first lets running queries observe the token. The source is disposed here
            // only when no query is running; otherwise the last query's finally block disposes it.
            _queryCancel.Cancel();
            if (_queries == 0)
            {
                _queryCancel.Dispose();
            }

            _rendererAssetInteractionController.PropertyChanged -= RendererAssetInteractionController_PropertyChanged;
            SelectedAssets.CollectionChanged -= SelectedAssets_CollectionChanged;
            // Closing the editor goes through the setter, so the editor is disposed before the
            // collections it was built from.
            ActiveGroup = null;
            _selectedAssetGroups.Dispose();
            _selectedAssets.Dispose();
            _assetQueryCache.Clear();
        }

        /// <summary>
        /// Deselects a group of assets.
        /// </summary>
        internal void Deselect(AssetInstanceGroupViewModel group) => Array.ForEach(group.ToArray(), instance => _assetMouseState.DeselectEntity(instance.RendererInstanceId));

        /// <summary>
        /// Deselects all assets.
        /// </summary>
        internal void DeselectAll() => _assetMouseState.ClearAllEntities();

        /// <summary>
        /// Deletes a group of assets.
        /// </summary>
        internal void Delete(AssetInstanceGroupViewModel group)
        {
            // The IDs are copied first because each deselection changes the selection the group is
            // built from, and the loop must not enumerate the group while it shrinks.
            var ids = group.Select(instance => instance.RendererInstanceId).ToArray();
            Array.ForEach(ids, id => _assetMouseState.DeselectEntity(id));
            _rendererAssetInteractionController.DeleteEntities(ids);
        }

        /// <summary>
        /// Deletes all assets.
        /// </summary>
        internal void DeleteAll() => _assetContextMenuBehavior.DeleteSelectedAssets();

        internal void ResetToDefault(AssetInstanceGroupViewModel group)
        {
            // Only instances flagged as customized are passed, each with null customization data;
            // the same call shape is used by ResetAllToDefault.
            var customizableAssets = group.Where(i => i.IsCustomized).Select(i => i.RendererInstanceId).ToList();
            _rendererAssetInteractionController.CustomizeAssets(customizableAssets, null);
        }

        internal void ResetAllToDefault()
        {
            // Unlike ResetToDefault, groups that are not editable are skipped, so their customized
            // instances keep their data.
            var customizableAssets = SelectedAssetGroups.Where(g => g.IsEditable).SelectMany(g => g.Where(i => i.IsCustomized).Select(i => i.RendererInstanceId)).ToList();
            _rendererAssetInteractionController.CustomizeAssets(customizableAssets, null);
        }

        private AssetInstanceViewModel TransformRendererInstanceToInstanceViewModel(RendererInstanceId instanceId)
        {
            // Geometry takes its customized flag from the sent model's Customizations string. A
            // placeholder takes it from the options data of a pending customization operation. Any
            // other entity type throws NotSupportedException.
            switch (instanceId.Type)
            {
                case SceneEntityType.GEOMETRY:
                    if (!_rendererAssetWorldState.TryGetAssetInstance(instanceId, out var instance))
                    {
                        throw new KeyNotFoundException("Could not find asset for the given renderer ID.");
                    }
                    // The cast throws InvalidCastException if the stored model is not a
                    // SentAssetModel.
                    var model = (WorldTransfer.SentAssetModel)instance.Item1.Model;
                    return new AssetInstanceViewModel(model.VariantId, instanceId, !string.IsNullOrEmpty(model.Customizations));
                case SceneEntityType.PLACEHOLDER:
                    var key = _rendererAssetWorldState.GetAssetKeyForPlaceholder(instanceId.ModelId);
                    var operation = _rendererAssetInteractionController.GetPendingOperation(instanceId) as ICustomizationOperation;
                    bool isKnownCustomized = !string.IsNullOrEmpty(operation?.ParametricOptionsData);
                    return new AssetInstanceViewModel(key.VariantId, instanceId, isKnownCustomized);
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Key precedence: a pending CreateOperation supplies the whole key. Otherwise the key
        /// comes from the sent model or the placeholder, and a pending customization's options data
        /// replaces its options.
        /// </summary>
        private Task<AssetViewModel> InitializeAssetViewModelAsync(RendererInstanceId instanceId)
        {
            var customizationOperation = _rendererAssetInteractionController.GetPendingOperation(instanceId) as ICustomizationOperation;
            AssetModelKey assetModelKey;
            var createAssetOperation = customizationOperation as Eltador.Assets.Modification.CreateOperation;
            if (!(createAssetOperation is null))
            {
                assetModelKey = new AssetModelKey(createAssetOperation.Definition.Id, createAssetOperation.Source, createAssetOperation.ParametricOptionsData);
            }
            else
            {
                switch (instanceId.Type)
                {
                    case SceneEntityType.GEOMETRY:
                        if (!_rendererAssetWorldState.TryGetAssetInstance(instanceId, out var instance))
                        {
                            throw new KeyNotFoundException($"Could not find an operation or sent model for asset instance {instanceId}.");
                        }
                        var model = (WorldTransfer.SentAssetModel)instance.Item1.Model;
                        assetModelKey = (AssetModelKey)model;
                        break;
                    case SceneEntityType.PLACEHOLDER:
                        assetModelKey = _rendererAssetWorldState.GetAssetKeyForPlaceholder(instanceId.ModelId);
                        break;
                    default: throw new NotSupportedException();
                }
                // We've been given a specific set of options which is used by a pending operation.
                if (!(customizationOperation?.ParametricOptionsData is null))
                {
                    assetModelKey = new AssetModelKey(assetModelKey.VariantId, assetModelKey.Source, customizationOperation.ParametricOptionsData);
                }
            }

            // Only VariantId and Source form the cache key. For example, two instances of one
            // variant, one of them with pending options, share the same cached task.
            return _assetQueryCache.GetOrAdd((assetModelKey.VariantId, assetModelKey.Source), QueryAssetViewModelAsync);
        }

        private async Task<AssetViewModel> QueryAssetViewModelAsync((Guid id, AssetSourceType source) key)
        {
            // Checked before the counter is incremented, so a query started after Dispose ends as
            // a cancelled task without touching the count.
            _queryCancel.Token.ThrowIfCancellationRequested();
            Interlocked.Increment(ref _queries);
            try
            {
                // Remote keys go to the query executor unless legacy offline assets are on. An
                // empty result produces an unknown-asset model for that id and source; otherwise
                // the data of the first result is used.
                if (key.source == AssetSourceType.Remote && !_assetLibrarySourceState.UseLegacyOfflineAssets)
                {
                    var results = await _assetQueryExecutor.QueryParentAssetsAsync(new[] { key.id }, _queryCancel.Token);
                    return results.Count == 0
                        ? _assetViewModelFactory.GenerateUnknown(key.id, key.source)
                        : _assetViewModelFactory.Generate(key.source, await results.GetDataAsync(0, _queryCancel.Token));
                }
                else
                {
                    // Non-remote keys and legacy offline mode load the definition from the local
                    // loader and pass it straight to the factory.
                    var definition = await _legacyAssetLoader.GetDefinitionAsync(key.id, -1, _queryCancel.Token);
                    return _assetViewModelFactory.Generate(key.source, definition);
                }
            }
            finally
            {
                // Decrement and cancellation check together mean that only the last query to
                // finish after Dispose releases the source. The source is never disposed while a
                // query can still read its token.
                if (Interlocked.Decrement(ref _queries) == 0 && _queryCancel.IsCancellationRequested)
                {
                    _queryCancel.Dispose();
                }
            }
        }

        private AssetInstanceGroupViewModel TransformCollectionViewGroupToGroupViewModel(object groupObject)
        {
            // Entries of view.Groups are cast to CollectionViewGroup. The group's live Items list
            // and the loader method are handed to the group view model.
            var group = (CollectionViewGroup)groupObject;
            return new AssetInstanceGroupViewModel(group.Items, InitializeAssetViewModelAsync);
        }

        private void SelectedAssets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // An emptied editing group is closed only when no customization and no variant switch
            // is under way. During either of those, an empty group keeps its editor.
            if (!_rendererAssetInteractionController.IsCustomizing &&
                ActiveGroup is { IsSwitchingVariants: false } group &&
                group.ItemCount == 0)
            {
                ActiveGroup = null;
            }

            RaisePropertyChanged(nameof(CanModifySelection));
        }

        private void RendererAssetInteractionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the ActiveTool change matters to CanModifySelection. The IsCustomizing branch
            // runs only when customization has just ended and an editor is open.
            if (e.PropertyName == nameof(IRendererAssetInteractionController.ActiveTool))
            {
                RaisePropertyChanged(nameof(CanModifySelection));
            }
            else if (e.PropertyName == nameof(IRendererAssetInteractionController.IsCustomizing) &&
                !_rendererAssetInteractionController.IsCustomizing &&
                !(ActiveGroup is null))
            {
                // Customizing rebuilds the selection groups, so once it ends the editor is
                // recreated against the new group with the same variant. If no such group exists,
                // the editor is closed.
                var updatedGroup = SelectedAssetGroups.FirstOrDefault(g => g.VariantId == ActiveGroup.ActiveVariant.VariantId);
                // The match is by the editor's ActiveVariant. If no current group has that
                // variant, the setter disposes the old editor and leaves none open.
                ActiveGroup = updatedGroup is null ? null : new AssetInstanceGroupEditingViewModel(updatedGroup, this, _assetCustomizationsViewModelFactory,
                    _rendererAssetInteractionController,
                    _rendererAssetWorldState,
                    _assetMouseState);
                return;
            }
        }
    }
}
