/*
 * Edits the selected instances of one asset that share a variant. A predicate filters the shared
 * selection, ActiveVariant is kept in step with the variant those instances carry, and the
 * customizations view model is rebuilt from pending customization operations or from world state.
 * SwitchVariantAsync replaces the instances in the renderer with the chosen variant, reselects
 * them, and points the predicate at the ids it gets back. While a switch runs, the
 * IsSwitchingVariants flag stops selection events from resynchronizing. The selection subscription
 * made in the constructor is removed only by Dispose.
 */
using Eltador.Assets.Customization;
using Eltador.Gui.Assets;
using Eltador.Renderer;
using Eltador.RendererAssetLibrary;
using Eltador.WorldTransfer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Eltador.Gui.RendererAssetLibrary
{
    public sealed class AssetInstanceGroupEditingViewModel : ObservableObject, IEnumerable<AssetInstanceViewModel>, IDisposable
    {
        private readonly IRendererAssetInteractionController _rendererAssetInteractionController;
        private readonly IRendererAssetWorldState _rendererAssetWorldState;
        private readonly IAssetMouseState _assetMouseState;
        private readonly AssetSelectionViewModel _selectionViewModel;
        private readonly AssetCustomizationsViewModelFactory _customizationsViewModelFactory;
        /// <summary>
        /// Decides which selected instances belong to this editor. It starts as a match on the
        /// group's variant id and, after a switch, becomes a match on the ids returned by
        /// ReplaceEntities.
        /// </summary>
        private Func<AssetInstanceViewModel, bool> _isEditedItem;
        private VariantViewModel _activeVariant;
        private AssetCustomizationsViewModel _customizations;
        private bool _isSwitchingVariants;

        public AssetViewModel Asset { get; }

        /// <summary>
        /// Re-enumerates and filters the live selection on every read.
        /// </summary>
        public int ItemCount => this.AssetInstances.Count();

        public IReadOnlyList<VariantViewModel> AvailableVariants { get; }

        private IEnumerable<AssetInstanceViewModel> AssetInstances =>
            _selectionViewModel.SelectedAssets.Where(_isEditedItem);

        public VariantViewModel ActiveVariant
        {
            get => _activeVariant;
            set => SetProperty(ref _activeVariant, value);
        }

        public bool ShowCustomizationPanel
        {
            get
            {
                if (ActiveVariant.HasMaterialCustomization)
                {
                    return true;
                }

                // For remote assets, a null list leaves the lifted comparison false, so the panel
                // shows. An empty list makes the comparison true, so the panel hides.
                if (Asset.Source == Cad.Assets.AssetSourceType.Remote)
                {
                    return !(Customizations.MaterialCustomizations?.Count <= 0);
                }

                return false;
            }
        }

        public AssetCustomizationsViewModel Customizations
        {
            get => _customizations;
            private set => SetProperty(ref _customizations, value);
        }

        public bool IsSwitchingVariants
        {
            get => _isSwitchingVariants;
            private set => SetProperty(ref _isSwitchingVariants, value);
        }

        public AssetInstanceGroupEditingViewModel(
            AssetInstanceGroupViewModel group,
            AssetSelectionViewModel selectionViewModel,
            AssetCustomizationsViewModelFactory customizationsViewModelFactory,
            IRendererAssetInteractionController rendererAssetInteractionController,
            IRendererAssetWorldState rendererAssetWorldState,
            IAssetMouseState assetMouseState)
        {
            _rendererAssetInteractionController = rendererAssetInteractionController;
            _rendererAssetWorldState = rendererAssetWorldState;
            _assetMouseState = assetMouseState;
            _selectionViewModel = selectionViewModel;
            _customizationsViewModelFactory = customizationsViewModelFactory;
            Asset = group.ParentAsset;
            AvailableVariants = new ReadOnlyCollection<VariantViewModel>(Asset.Variants);
            // group.VariantId is read on each call rather than once, so the predicate follows
            // whatever the group's first instance currently carries.
            _isEditedItem = inst => inst.VariantId == group.VariantId;
            _selectionViewModel.SelectedAssets.CollectionChanged += AssetInstanceCollectionChanged;

            // When the variant is already in step, SynchronizeActiveVariant refreshes as well, so
            // Customizations is built twice here. When the variant changed, this Refresh is the
            // one that builds it.
            SynchronizeActiveVariant();
            Refresh();
        }

        internal async Task SwitchVariantAsync()
        {
            // Only the first edited instance is compared. A switch to the variant they already
            // use, or with no variant chosen, does nothing.
            if (ActiveVariant == null || ActiveVariant.VariantId == GetInstanceVariantId())
            {
                return;
            }

            // ReplaceEntities and SelectEntity change the selection, and the flag keeps the
            // resulting events from resynchronizing against a half-switched set.
            IsSwitchingVariants = true;
            try
            {
                // Snapshots the ids with ToArray before the predicate is swapped below. Otherwise
                // the query would be evaluated against the new, still empty id list.
                var instances = AssetInstances.Select(instance => instance.RendererInstanceId).ToArray();
                // Awaited on the captured context, so the rest, including the finally block, runs
                // back on the calling (UI) thread.
                var outline = await ActiveVariant.StaticData.GetOutlineAsync(ActiveVariant.VariantId);
                var placement = new AssetPlacementDefinition((Eltador.Assets.AssetSourceType)ActiveVariant.Source, Asset.AssetId,
                    ActiveVariant.VariantId, ActiveVariant.Name,
                    outline, null);
                var newInstances = new List<RendererInstanceId>();
                // The lambda captures the list by reference, so it sees the ids added by AddRange
                // on the next line.
                _isEditedItem = inst => newInstances.Contains(inst.RendererInstanceId);
                newInstances.AddRange(_rendererAssetInteractionController.ReplaceEntities(instances, placement));
                // Selecting each replacement puts it into SelectedAssets, where it passes the new
                // predicate.
                newInstances.ForEach(_assetMouseState.SelectEntity);
            }
            finally
            {
                IsSwitchingVariants = false;
                // Runs after the flag is cleared, so the active variant and customizations are
                // resynced with the replaced instances even when the load or replacement throws.
                SynchronizeActiveVariant();
                RaisePropertyChanged(nameof(ShowCustomizationPanel));
            }
        }

        private Guid? GetInstanceVariantId()
        {
            // Null when no selected instance passes the predicate.
            return AssetInstances.FirstOrDefault()?.VariantId;
        }

        public void ResetCustomizations()
        {
            // Only instances flagged IsCustomized are sent, each with null as the customization
            // data.
            _rendererAssetInteractionController.CustomizeAssets(
                AssetInstances.Where(i => i.IsCustomized).Select(i => i.RendererInstanceId).ToList(),
                null);
        }

        private void AssetInstanceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SynchronizeActiveVariant();
        }

        private void SynchronizeActiveVariant()
        {
            if (_isSwitchingVariants)
            {
                return;
            }

            var updated = false;
            var currentVariantId = GetInstanceVariantId();
            // Leaves ActiveVariant untouched when nothing is selected. If no available variant has
            // the instances' id, FirstOrDefault sets it to null.
            if (currentVariantId.HasValue && ActiveVariant?.VariantId != currentVariantId)
            {
                updated = true;
                ActiveVariant = AvailableVariants.FirstOrDefault(v => v.VariantId == currentVariantId);
            }

            // Refresh runs here only when the active variant was left as it was.
            if (!updated)
            {
                Refresh();
            }
        }

        public void Dispose()
        {
            _selectionViewModel.SelectedAssets.CollectionChanged -= AssetInstanceCollectionChanged;
        }

        private void Refresh()
        {
            GenerateCustomizationsViewModel();
            RaisePropertyChanged(nameof(ItemCount));
        }

        private void GenerateCustomizationsViewModel()
        {
            // ToArray fixes the id set now, but the outer Select stays deferred and runs whenever
            // the consumer enumerates it. A pending customization operation wins over the
            // world-state record.
            var instances = AssetInstances.Select(ai => ai.RendererInstanceId).ToArray()
                .Select(id =>
                {
                    string data;
                    if (_rendererAssetInteractionController.GetPendingOperation(id) is ICustomizationOperation op)
                    {
                        data = op.ParametricOptionsData;
                    }
                    else if (_rendererAssetWorldState.TryGetAssetInstance(id, out var instance))
                    {
                        // Reads the serialized customizations stored on the world-state model.
                        data = ((SentAssetModel)instance.Item1.Model).Customizations;
                    }
                    else
                    {
                        // An instance found in neither place becomes the default tuple, which the
                        // Where below drops.
                        return default((RendererInstanceId, PlacedAssetCustomizations?));
                    }

                    return (id, PlacedAssetCustomizations.Deserialize(data));
                }).Where(t => !t.Equals(default(
                    (RendererInstanceId, PlacedAssetCustomizations?))));

            Customizations = _customizationsViewModelFactory.Generate(instances, Asset, VariantIndex);
        }

        /// <summary>
        /// Yields -1 when the active variant's id is not among Asset.Variants.
        /// </summary>
        private int VariantIndex => Array.FindIndex(Asset.Variants, v => v.VariantId == ActiveVariant.VariantId);

        /// <summary>
        /// Enumerates the live filtered selection, not a snapshot.
        /// </summary>
        public IEnumerator<AssetInstanceViewModel> GetEnumerator()
        {
            return this.AssetInstances.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
