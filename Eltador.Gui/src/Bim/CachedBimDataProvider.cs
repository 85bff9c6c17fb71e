/*
 * Wraps an IBimDataProvider and caches its answers. The active view's element list is fetched once
 * through a Lazy task. Two lookups are built from that list by matching each element's entity
 * paths against the view's Instances: render instance id to element, and element id to render
 * instance ids. Per-id BIM info is cached on first request. Clear resets every cache, and
 * ApplySearchQueryAsync swaps the element list for a filtered copy while keeping the full list so
 * an empty query restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Bim;
using Eltador.Renderer;
using Eltador.WorldTransfer;

namespace Eltador.Gui.Bim
{
    public class CachedBimDataProvider : ICachedBimDataProvider, IBimDataProvider
    {
        private readonly IBimDataProvider _dataProvider;
        private readonly IEltadorView _eltadorView;
        /// <summary>
        /// Holds the full element list once a search has run. Null means no search has run since
        /// the last Clear.
        /// </summary>
        private BimElement[] _unfilteredBimElements;

        /// <summary>
        /// A Lazy wrapping a Task lets concurrent first callers share one provider request instead
        /// of each starting their own.
        /// </summary>
        private Lazy<Task<BimElement[]>> _bimElements;
        /// <summary>
        /// Both instance lookups are built from whichever list _bimElements holds when they are
        /// first read. ApplySearchQueryAsync does not rebuild them.
        /// </summary>
        private Lazy<Task<Dictionary<RendererInstanceId, BimElement>>> _renderInstanceIdLookup;
        private Dictionary<BimElementId, Cad.Bim.BimInfo[]> _bimElementIdLookup;
        private Lazy<Task<IDictionary<BimElementId, RendererInstanceId[]>>> _instancesByIdLookup;

        public CachedBimDataProvider(IBimDataProvider dataProvider, IEltadorView eltadorView)
        {
            _dataProvider = dataProvider;
            _eltadorView = eltadorView;
            // The constructor relies on Clear to create every cache field.
            Clear();
        }

        public void Clear()
        {
            _bimElements = new Lazy<Task<BimElement[]>>(CacheBimElementsAsync);
            _renderInstanceIdLookup = new Lazy<Task<Dictionary<RendererInstanceId, BimElement>>>(CacheBimElementsByRenderIdAsync);
            _bimElementIdLookup = new Dictionary<BimElementId, Cad.Bim.BimInfo[]>();
            _unfilteredBimElements = null;
            _instancesByIdLookup = new Lazy<Task<IDictionary<BimElementId, RendererInstanceId[]>>>(CacheRenderIdsByBimElementIdsAsync);
        }

        private async Task<BimElement[]> CacheBimElementsAsync()
        {
            try
            {
                return await _dataProvider.GetBimElementsOfActiveViewAsync();
            }
            catch
            {
                // Clear replaces the Lazy holding this failed task, so the next call retries the
                // fetch instead of rethrowing the cached fault. The exception still reaches the
                // current caller.
                Clear();
                throw;
            }
        }

        private async Task<Dictionary<RendererInstanceId, BimElement>> CacheBimElementsByRenderIdAsync()
        {
            var dict = new Dictionary<RendererInstanceId, BimElement>();

            // One element can yield several ids. If two elements resolve to the same instance id,
            // the element visited later overwrites the earlier one.
            foreach (var bimElement in await _bimElements.Value)
            {
                foreach (var entityPath in bimElement.EntityPaths)
                {
                    // Entity paths with no instance sent to the view are skipped.
                    if (_eltadorView.Instances.TryGetValue(entityPath, out var sentModelInstance))
                    {
                        var id = new RendererInstanceId(
                            sentModelInstance.Model.ModelId,
                            sentModelInstance.InstanceId,
                            RendererApi.SceneEntityType.GEOMETRY);

                        dict[id] = bimElement;
                    }
                }
            }

            return dict;
        }

        private async Task<IDictionary<BimElementId, RendererInstanceId[]>> CacheRenderIdsByBimElementIdsAsync()
        {
            var renderInstanceCache = new Dictionary<BimElementId, RendererInstanceId[]>();

            foreach (var bimElement in await _bimElements.Value)
            {
                var renderInstanceIds = new List<RendererInstanceId>();

                foreach (var entityPath in bimElement.EntityPaths)
                {
                    if (_eltadorView.Instances.TryGetValue(entityPath, out var sentModelInstance))
                    {
                        var id = new RendererInstanceId(
                            sentModelInstance.Model.ModelId,
                            sentModelInstance.InstanceId,
                            RendererApi.SceneEntityType.GEOMETRY);
                        renderInstanceIds.Add(id);
                    }
                }

                // Elements with no matching instance still get an entry, holding an empty array.
                renderInstanceCache[bimElement.Id] = renderInstanceIds.ToArray();
            }

            return renderInstanceCache;
        }

        public bool HostAppSupportsBim => _dataProvider.HostAppSupportsBim;

        public async Task<BimElement[]> GetBimElementsOfActiveViewAsync() => await _bimElements.Value;

        public async Task<Cad.Bim.BimInfo[]> GetByIdAsync(BimElementId id)
        {
            // The cache is checked before the await, so concurrent misses for the same id each
            // call the provider and the last result written is kept.
            if (_bimElementIdLookup.TryGetValue(id, out var cached))
            {
                return cached;
            }

            var info = await _dataProvider.GetByIdAsync(id);
            _bimElementIdLookup[id] = info;

            return info;
        }

        public async Task<BimElement> GetByRenderInstanceIdAsync(RendererInstanceId id)
        {
            (await _renderInstanceIdLookup.Value).TryGetValue(id, out var result);
            return result;
        }

        public async Task<IEnumerable<RendererInstanceId>> GetInstancesByElementIdAsync(BimElementId bimElementId)
        {
            if ((await _instancesByIdLookup.Value).TryGetValue(bimElementId, out var renderInstanceIds))
                return renderInstanceIds;

            // Unknown element ids give an empty sequence rather than null.
            return new RendererInstanceId[0];
        }

        public async Task ApplySearchQueryAsync(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                // An empty query restores the saved full list only if a search ran earlier;
                // otherwise the current list is left as it is. The saved list is kept for later
                // queries.
                if (_unfilteredBimElements != null)
                {
                    _bimElements = new Lazy<Task<BimElement[]>>(() => Task.FromResult(_unfilteredBimElements));
                }
            }
            else
            {
                // The first non-empty query saves the full list, fetching it if needed. Every
                // later query filters that saved list, not the previous result. For example,
                // searching "wall" and then "door" returns the door matches from all elements.
                if (_unfilteredBimElements == null)
                {
                    _unfilteredBimElements = await _bimElements.Value;
                }

                var filteredItems = _unfilteredBimElements.Where(bimElement =>
                    ContainsString(bimElement.Name) || 
                    ContainsString(bimElement.CategoryName)
                ).ToArray();

                _bimElements = new Lazy<Task<BimElement[]>>(() => Task.FromResult(filteredItems));
            }

            // Case-insensitive, invariant-culture substring test. An element matches when its Name
            // or its CategoryName contains the query.
            bool ContainsString(string str) => str.IndexOf(query, System.StringComparison.InvariantCultureIgnoreCase) > -1;
        }
    }
}
