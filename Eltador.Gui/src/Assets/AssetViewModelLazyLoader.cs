using System;
using System.Threading;
using System.Threading.Tasks;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.Gui.Assets
{
    /// <summary>
    /// One entry of an asset library snapshot whose view model is loaded on first request only, so a page of the library
    /// loads just the assets it shows. Later requests share the first load.
    /// </summary>
    public class AssetViewModelLazyLoader
    {
        private readonly Func<CancellationToken, Task<AssetViewModel>> _load;
        private readonly object _sync = new object();
        private Task<AssetViewModel> _loadTask;

        public AssetSourceType Source { get; }

        /// <summary>
        /// The entry at <paramref name="index"/> of a modern query result.
        /// </summary>
        public AssetViewModelLazyLoader(AssetSourceType source, AssetsModernApi.AssetQueryResult queryResult, int index, AssetViewModelFactory viewModelFactory)
        {
            Source = source;
            _load = async token => viewModelFactory.Generate(source, await queryResult.GetDataAsync(index, token).ConfigureAwait(false));
        }

        /// <summary>
        /// The asset definition of a file-based source, loaded in the background queue of the library.
        /// </summary>
        public AssetViewModelLazyLoader(AssetSourceType source, Guid assetId, int revision, AssetViewModelFactory viewModelFactory, AssetLoadingOperationManager assetLoadingOperationManager)
        {
            Source = source;
            _load = async token => viewModelFactory.Generate(source,
                await assetLoadingOperationManager.LoadAssetDefinitionAsync<AssetViewModelLazyLoader>(assetId, revision,
                    (Eltador.Assets.AssetSourceType)source, OperationSchedule.Queued, token).ConfigureAwait(false));
        }

        public bool IsLoaded => _loadTask?.Status == TaskStatus.RanToCompletion;

        /// <summary>
        /// Starts the load on the first call; a load that failed or was cancelled is started again by the next call.
        /// </summary>
        public Task<AssetViewModel> LoadAsync(CancellationToken cancellationToken = default)
        {
            lock (_sync)
            {
                if (_loadTask == null || _loadTask.IsFaulted || _loadTask.IsCanceled)
                {
                    _loadTask = _load(cancellationToken);
                }

                return _loadTask;
            }
        }
    }
}
