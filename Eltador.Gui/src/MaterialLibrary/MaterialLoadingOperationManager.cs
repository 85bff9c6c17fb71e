using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Eltador.EltadorSettings.Localization;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.MaterialDeployment.Adapter.DTOs;

namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// Loads the metadata of library materials for their tiles. Queued loads run one after another,
    /// so scrolling through the library does not start a request per tile at once; immediate loads
    /// skip the queue. Loaded metadata is kept per id and revision.
    /// </summary>
    public class MaterialLoadingOperationManager
    {
        private readonly IMaterialDeploymentClient _materialDeploymentClient;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly SemaphoreSlim _queue = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<(Guid, int), MaterialMetaData> _loaded = new ConcurrentDictionary<(Guid, int), MaterialMetaData>();
        private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _pending = new ConcurrentDictionary<Guid, CancellationTokenSource>();

        public MaterialLoadingOperationManager(IMaterialDeploymentClient materialDeploymentClient, ILanguagesProvider languagesProvider)
        {
            _materialDeploymentClient = materialDeploymentClient;
            _languagesProvider = languagesProvider;
        }

        public async Task<MaterialMetaData> LoadMaterialMetaDataAsync(Guid id, int revision, OperationSchedule schedule, CancellationToken cancellationToken)
        {
            if (_loaded.TryGetValue((id, revision), out var cached))
            {
                return cached;
            }

            using var operation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            _pending[id] = operation;
            try
            {
                if (schedule == OperationSchedule.Queued)
                {
                    await _queue.WaitAsync(operation.Token);
                }

                try
                {
                    var metaData = await _materialDeploymentClient.GetMetaAsync(id, _languagesProvider.ActiveLanguage, operation.Token);
                    _loaded[(id, revision)] = metaData;
                    return metaData;
                }
                finally
                {
                    if (schedule == OperationSchedule.Queued)
                    {
                        _queue.Release();
                    }
                }
            }
            finally
            {
                _pending.TryRemove(new System.Collections.Generic.KeyValuePair<Guid, CancellationTokenSource>(id, operation));
            }
        }

        /// <summary>
        /// Cancels a load still running for the tile; its caller sees an OperationCanceledException.
        /// </summary>
        public void CancelLoadMaterialDefiniton(MaterialDefinitionViewModel materialDefinition)
        {
            if (_pending.TryGetValue(materialDefinition.Id, out var operation))
            {
                operation.Cancel();
            }
        }
    }
}
