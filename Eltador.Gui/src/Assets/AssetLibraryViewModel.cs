using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Assets;
using Eltador.Assets.Placement;
using Eltador.AssetsModernApi;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// The logic of the asset library window: the filter runs a query of the modern asset API, its answer becomes a
    /// snapshot, and a chosen variant is handed to the placement controller.
    /// </summary>
    public class AssetLibraryViewModel : ObservableObject
    {
        private readonly IAssetQueryExecutor _assetQueryExecutor;
        private readonly AssetLibrarySnapshotFactory _snapshotFactory;
        private readonly IAssetPlacementController _assetPlacementController;
        private CancellationTokenSource _queryCancellation;
        private AssetLibrarySnapshot _snapshot;

        public AssetLibraryViewModel(IAssetQueryExecutor assetQueryExecutor, AssetLibrarySnapshotFactory snapshotFactory,
            IAssetPlacementController assetPlacementController)
        {
            _assetQueryExecutor = assetQueryExecutor;
            _snapshotFactory = snapshotFactory;
            _assetPlacementController = assetPlacementController;
            Filter = new AssetLibraryFilterState(AssetSourceType.Remote);
        }

        public AssetLibraryFilterState Filter { get; }

        public AssetLibrarySnapshot Snapshot
        {
            get => _snapshot;
            private set => SetProperty(ref _snapshot, value);
        }

        /// <summary>
        /// The assets of the current snapshot that have been loaded.
        /// </summary>
        public ObservableCollection<AssetViewModel> Assets { get; } = new ObservableCollection<AssetViewModel>();

        /// <summary>
        /// Queries with the current filter; a query still running is cancelled, so only the newest answer is shown.
        /// Its categories (<see cref="AssetLibrarySnapshot.Categories"/>) and tags are offered for the next query.
        /// </summary>
        public async Task RefreshAsync()
        {
            _queryCancellation?.Cancel();
            var cancellation = _queryCancellation = new CancellationTokenSource();
            var token = cancellation.Token;

            var result = await _assetQueryExecutor.QueryAsync(Filter.SearchText, Filter.SelectedCategory, Filter.ActiveTags.ToArray(), null, token);
            var snapshot = await _snapshotFactory.GenerateAsync(Filter, result, token);
            token.ThrowIfCancellationRequested();
            Snapshot = snapshot;
            // The tags of the answer become the filter's choices; those already offered keep their state.
            foreach (var tag in snapshot.Tags)
            {
                Filter.AddOrUpdateTag(new TagState(tag));
            }

            Assets.Clear();
            foreach (var loader in snapshot.Assets)
            {
                var asset = await loader.LoadAsync(token);
                token.ThrowIfCancellationRequested();
                Assets.Add(asset);
            }
        }

        /// <summary>
        /// Starts placing the variant in the document; the placement controller refuses it without a licence for content.
        /// </summary>
        public async Task PlaceAsync(VariantViewModel variant, AssetPlacementModeViewModel placementMode = null)
        {
            var outline = await variant.StaticData.GetOutlineAsync(variant.VariantId);
            var definition = new AssetDefinition
            {
                // The placed model is the variant.
                Id = variant.VariantId,
                Name = variant.Name,
                Description = variant.Description,
                Outline = outline
            };

            _assetPlacementController.BeginAssetPlacement(new AssetPlacementEventArgs(definition,
                (Eltador.Assets.AssetSourceType)variant.Source, placementMode?.Value, null));
        }
    }
}
