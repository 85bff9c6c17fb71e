/*
 * Loads asset definitions and merges concurrent requests for the same asset id and source into one
 * shared job. Each caller's cancellation token counts as a request on the job, and the load itself
 * is cancelled only once every request has cancelled. A job either starts at once on the calling
 * thread or goes to a per-owner, per-source queue, where a dedicated background thread runs its
 * tasks one at a time in order.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Assets;
using Eltador.Execution;
using Eltador.ExtensionMethods;

namespace Eltador.Gui.Assets
{
    public class AssetLoadingOperationManager
    {
        private readonly IAssetComponentResolver _assetComponentResolver;
        /// <summary>
        /// Holds the job currently serving each key, so a later request can join it instead of
        /// starting another load.
        /// </summary>
        private readonly ConcurrentDictionary<AssetKey, Job> _cache = new ConcurrentDictionary<AssetKey, Job>();
        /// <summary>
        /// One queue, and so one loader thread, for each pair of queue owner type and asset source.
        /// </summary>
        private readonly ConcurrentDictionary<(Type QueueOwner, AssetSourceType AssetSource), LoadQueue> _loadQueues
            = new ConcurrentDictionary<(Type, AssetSourceType), LoadQueue>();

        public AssetLoadingOperationManager(IAssetComponentResolver assetComponentResolver)
        {
            _assetComponentResolver = assetComponentResolver;
        }

        public Task<AssetDefinition> LoadAssetDefinitionAsync<TQueueOwner>(Guid assetId, int targetRevision, AssetSourceType assetSource, OperationSchedule schedule,
            CancellationToken cancellationToken = default)
        {
            var key = new AssetKey(assetId, assetSource);
            Job current;
            // The lock serialises callers, so two requests cannot both build a job for the same
            // key. It also keeps TryAddRequest, which changes the job's request count, from being
            // run twice by AddOrUpdate.
            lock (_cache)
            {
                current = _cache.AddOrUpdate(key,
                    k =>
                    {
                        var job = new Job(this, key, targetRevision, cancellationToken);

                        return job;
                    },
                    (k, job) =>
                    {
                        // A job whose requests have all cancelled refuses new requests and is
                        // replaced. A request that joins a job gets the result for the revision
                        // that job was created with.
                        if (!job.TryAddRequest(cancellationToken))
                        {
                            job = new Job(this, key, targetRevision, cancellationToken);
                        }

                        return job;
                    });
            }

            StartOrQueueJob(current);

            return TaskCancellationShim.Wrap(current.Task, cancellationToken);

            void StartOrQueueJob(Job job)
            {
                // A joined job may already be running or finished. A job that is still queued
                // keeps the Created status, so it can be started here or queued again; the queue
                // loop skips it once it has run.
                if (job.Task.Status != TaskStatus.Created)
                {
                    return;
                }

                if (schedule == OperationSchedule.Immediately)
                {
                    try
                    {
                        // Another caller may start the same task first, and the resulting
                        // exception is ignored.
                        job.Task.Start();
                    }
                    catch
                    {
                    }

                    return;
                }

                var queue = _loadQueues.GetOrAdd((typeof(TQueueOwner), assetSource), k => new LoadQueue());
                queue.Queue.Add(job.Task);
            }
        }

        private class LoadQueue
        {
            public BlockingCollection<Task> Queue { get; } = new BlockingCollection<Task>();

            public LoadQueue()
            {
                var thread = new Thread(ProcessLoadQueue)
                {
                    IsBackground = true,
                    Name = "Asset Loader"
                };

                thread.Start();
            }

            private void ProcessLoadQueue()
            {
                foreach (var task in Queue.GetConsumingEnumerable())
                {
                    // Skips tasks that have already been started elsewhere, including duplicate
                    // queue entries.
                    if (task.Status != TaskStatus.Created)
                    {
                        continue;
                    }

                    try
                    {
                        task.RunSynchronously();
                    }
                    catch
                    {
                        // We handle the exceptions in the task continuations.
                    }
                }
            }
        }

        /// <summary>
        /// Struct field equality makes two keys with the same id and source match in the cache.
        /// </summary>
        private struct AssetKey
        {
            public Guid Id { get; init; }
            public AssetSourceType Source { get; init; }

            public AssetKey(Guid id, AssetSourceType source)
            {
                Id = id;
                Source = source;
            }
        }


        private class Job
        {
            private readonly ConcurrentBag<CancellationTokenRegistration> _cancellationTokenRegistrations = new ConcurrentBag<CancellationTokenRegistration>();
            private readonly object _requestsSync = new object();
            private readonly CancellationTokenSource _cancellationTokenSource;
            /// <summary>
            /// Starts at 1 from the constructor. For example, requests A and B give 2; cancelling A
            /// leaves 1, cancelling B reaches 0, and the load is cancelled.
            /// </summary>
            private int _requests;

            public AssetKey Key { get; }
            public Task<AssetDefinition> Task { get; }

            public Job(AssetLoadingOperationManager owner, AssetKey key, int targetRevision, CancellationToken cancellationToken)
            {
                Key = key;
                _cancellationTokenSource = new CancellationTokenSource();
                // This runs before the job is shared, so it needs no lock. An already cancelled
                // token runs RemoveRequest at once, which brings the count to 0.
                AddRequestInternal(cancellationToken);

                Task = new Task<AssetDefinition>(() =>
                {
                    try
                    {
                        // This blocks the thread running the task until the loader finishes.
                        return owner._assetComponentResolver
                                    .ResolveAssetDefinitionLoader(key.Source)
                                    .GetDefinitionAsync(key.Id, targetRevision, _cancellationTokenSource.Token).GetAwaiter().GetResult();
                    }
                    finally
                    {
                        // The job is passed as the expected value for its key, together with the
                        // key itself.
                        owner._cache.CompareRemove(Key, this);

                        foreach (var cancellationTokenRegistration in _cancellationTokenRegistrations)
                        {
                            cancellationTokenRegistration.Dispose();
                        }

                        _cancellationTokenSource.Dispose();
                    }
                });
            }

            public bool TryAddRequest(CancellationToken cancellationToken)
            {
                lock (_requestsSync)
                {
                    // Zero means the load is already cancelled, so joining it would only return a
                    // cancelled result.
                    if (_requests == 0)
                    {
                        return false;
                    }

                    AddRequestInternal(cancellationToken);
                    return true;
                }
            }

            private void AddRequestInternal(CancellationToken cancellationToken)
            {
                _requests++;
                // A default token never fires, so such a request keeps the job alive until the
                // load ends.
                _cancellationTokenRegistrations.Add(cancellationToken.Register(RemoveRequest));
            }

            private void RemoveRequest()
            {
                lock (_requestsSync)
                {
                    if (--_requests == 0)
                    {
                        _cancellationTokenSource.Cancel();
                    }
                }
            }
        }
    }
}
