/*
 * Builds immutable AssetLibrarySnapshot objects from a query result combined with the current
 * AssetLibraryFilterState. The async overload handles the AssetsModernApi result: it first fills
 * the factory's category and tag name caches in parallel for ids not yet known, then loads the
 * result items, registers them as new content and marks a group active when it matches the
 * selected category or a checked tag. The synchronous overload takes names straight from the
 * query's hit groups, matches tags by name, and merges all known categories through
 * BuildCategoryList. TagNames and CategoryNames expose the caches as live read-only views.
 */
using Eltador.Assets;
using Eltador.AssetsModernApi;
using Eltador.Cad.Assets;
using Eltador.Content;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.Localization;
using static Eltador.Localization.Assets;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.Gui.Assets
{
    public class AssetLibrarySnapshotFactory
    {
        #region Fields

        private readonly AssetViewModelFactory _viewModelFactory;
        private readonly IAssetQueryExecutor _assetQueryExecutor;
        private readonly ILanguagesProvider _languagesProvider;
        private readonly AssetLoadingOperationManager _assetLoadingOperationManager;
        private readonly INewContentItemManager _newContentItemManager;
        private readonly ISettingsDataProvider _settingsDataProvider;

        /// <summary>
        /// Read from settings at the start of each async GenerateAsync and consulted by the cache
        /// loaders; it is instance state, so overlapping calls share it.
        /// </summary>
        private bool _isOfflineAssetNameCache;

        /// <summary>
        /// Entries persist across calls, so a name is requested once per factory instance;
        /// concurrent dictionaries allow overlapping GenerateAsync calls to write them.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _tagNameCache = new ConcurrentDictionary<Guid, string>();
        private readonly ConcurrentDictionary<Guid, string> _categoryNameCache = new ConcurrentDictionary<Guid, string>();

        #endregion Fields

        #region Properties

        public IReadOnlyDictionary<Guid, string> TagNames { get; }

        public IReadOnlyDictionary<Guid, string> CategoryNames { get; }

        #endregion Properties

        #region Constructors

        public AssetLibrarySnapshotFactory(AssetViewModelFactory viewModelFactory,
                                           IAssetQueryExecutor assetQueryExecutor,
                                           ILanguagesProvider languagesProvider,
                                           AssetLoadingOperationManager assetLoadingOperationManager,
                                           INewContentItemManager newContentItemManager,
                                           ISettingsDataProvider settingsDataProvider)
        {
            _viewModelFactory = viewModelFactory;
            _assetQueryExecutor = assetQueryExecutor;
            _languagesProvider = languagesProvider;
            _assetLoadingOperationManager = assetLoadingOperationManager;
            _newContentItemManager = newContentItemManager;
            _settingsDataProvider = settingsDataProvider;

            // ReadOnlyDictionary wraps the cache instead of copying it, so these views show names
            // added by later calls.
            TagNames = new ReadOnlyDictionary<Guid, string>(_tagNameCache);
            CategoryNames = new ReadOnlyDictionary<Guid, string>(_categoryNameCache);
        }

        #endregion Constructors

        #region Methods

        public async Task<AssetLibrarySnapshot> GenerateAsync(AssetLibraryFilterState filterState, Eltador.AssetsModernApi.AssetQueryResult queryResult, CancellationToken cancellationToken = default)
        {
            // When this setting is true, the name queries are issued without the cancellation
            // token and without ConfigureAwait(false).
            _isOfflineAssetNameCache = _settingsDataProvider.CurrentSettingsData.GetValue<Setting.UseOfflineAssets, bool>();

            // Both caches must hold every hit id before CreateGroupSnapshot runs, because it reads
            // names[kvp.Key] and the indexer throws KeyNotFoundException for an id the lookup did
            // not return.
            await Task.WhenAll(
                UpdateCacheAsync<AssetCategory>(
                    queryResult.CategoryHits.Select(g => g.Key),
                    _categoryNameCache,
                    async (ids, token) =>
                    {
                        if (_isOfflineAssetNameCache)
                        {
                            return await _assetQueryExecutor.QueryCategoriesAsync(ids);
                        }
                        else
                        {
                            return await _assetQueryExecutor.QueryCategoriesAsync(ids, cancellationToken).ConfigureAwait(false);
                        }
                    }
                ),
                UpdateCacheAsync<AssetTag>(
                    queryResult.TagHits.Select(g => g.Key),
                    _tagNameCache,
                    async (ids, token) => 
                    {
                        if (_isOfflineAssetNameCache)
                        {
                            return await _assetQueryExecutor.QueryTagsAsync(ids);
                        }
                        else
                        {
                            return await _assetQueryExecutor.QueryTagsAsync(ids, cancellationToken).ConfigureAwait(false);
                        }
                    }
                )
            ).ConfigureAwait(false);

            // NOTE: Have just the ids available upon query completion to allow to set up view models without data loaded yet,
            //       but the ability to select the ui items. Should increase initial loading speed.
            var resultItems = await queryResult.GetAllDataAsync(cancellationToken).ConfigureAwait(false);
            // Item ids are registered before any view model exists.
            _newContentItemManager.RegisterNewItems(ContentType.Asset, resultItems.Select(t => t.Guid));

            // Each lazy loader keeps the query result and its position i, so item data is fetched
            // later by index instead of being held in the snapshot.
            var result = new AssetLibrarySnapshot
            {
                Assets = resultItems
                                    .Select((_, i) => new AssetViewModelLazyLoader(AssetSourceType.Remote, queryResult, i, _viewModelFactory))
                                    .ToArray(),
                AllVariantsCount = queryResult.VariantCount,
                Categories = queryResult.CategoryHits.Select(kvp => CreateGroupSnapshot(kvp, _categoryNameCache)).ToArray(),
                Tags = queryResult.TagHits.Select(kvp => CreateGroupSnapshot(kvp, _tagNameCache)).ToArray(),
                SearchTerm = filterState.SearchText
            };

            return result;

            // Requests names only for ids missing from the cache: with hits {A, B, C} and A
            // cached, only {B, C} are sent, and when nothing is missing no request is made at all.
            async Task UpdateCacheAsync<TResponse>(
                IEnumerable<Guid> ids,
                IDictionary<Guid, string> nameCache,
                Func<IEnumerable<Guid>, CancellationToken, Task<ICollection<TResponse>>> requestMethod)
                where TResponse : IQueryGroupItem
            {
                // NOTE: Only do API calls for unknown values.
                ids = ids.Except(nameCache.Keys);

                // NOTE: No need to do API call if everything is known already.
                var tagResponses = ids.Any() ? await requestMethod(ids, cancellationToken).ConfigureAwait(false) : Enumerable.Empty<TResponse>();

                foreach (var tagResponse in tagResponses)
                {
                    // Stores the name in the language active at this moment; ids already cached
                    // are filtered out above, so their stored names are kept as they are.
                    nameCache[tagResponse.Guid] = tagResponse.Name[_languagesProvider.ActiveLanguage];
                }
            }

            // A group counts as active when its id equals the selected category or appears among
            // the checked tag ids, and both categories and tags go through this same test.
            QueryGroupSnapshot CreateGroupSnapshot(KeyValuePair<Guid, int> kvp, IDictionary<Guid, string> names)
            {
                var snapshot = new QueryGroupSnapshot
                {
                    Id = kvp.Key,
                    Name = names[kvp.Key],
                    Count = kvp.Value,
                    IsActive = (kvp.Key == filterState.SelectedCategory) || filterState.ActiveTags.Contains(kvp.Key)
                };

                return snapshot;
            }
        }

        /// <summary>
        /// Unlike the async overload, this uses no name cache: names and hit counts come directly
        /// from the Eltador.Assets query result, and the snapshot's Source is set from assetSource.
        /// </summary>
        public AssetLibrarySnapshot GenerateAsync(AssetSourceType assetSource,
                                                  AssetLibraryFilterState filterState,
                                                  Eltador.Assets.AssetQueryResult queryResult,
                                                  IList<QueryHitGroup> allCategories,
                                                  ICollection<string> activeTagNames)
        {
            // NOTE: Have just the ids available upon query completion to allow to set up view models without data loaded yet,
            //       but the ability to select the ui items. Should increase initial loading speed.
            _newContentItemManager.RegisterNewItems(ContentType.Asset, queryResult.ResultItems.Select(t => t.Identifier));

            // For both categories and tags, a group is active when its id equals the selected
            // category or its name is in activeTagNames, so tags match by name here rather than by
            // id.
            var result = new AssetLibrarySnapshot
            {
                Assets = queryResult.ResultItems
                                    .Select(art => new AssetViewModelLazyLoader(assetSource,
                                                                                art.Identifier,
                                                                                art.Revision,
                                                                                _viewModelFactory,
                                                                                _assetLoadingOperationManager))
                                    .ToArray(),
                AllVariantsCount = queryResult.TotalHits,
                Categories = BuildCategoryList(queryResult.CategoryHits.Select(group => new QueryGroupSnapshot
                {
                    Id = group.Identifier,
                    Name = group.Name,
                    Count = group.Hits,
                    IsActive = group.Identifier == filterState.SelectedCategory || activeTagNames.Contains(group.Name)
                }), allCategories, filterState.SelectedCategory),
                Tags = queryResult.TagHits.Select(group => new QueryGroupSnapshot
                {
                    Id = group.Identifier,
                    Name = group.Name,
                    Count = group.Hits,
                    IsActive = group.Identifier == filterState.SelectedCategory || activeTagNames.Contains(group.Name)
                }).ToArray(),
                SearchTerm = filterState.SearchText,
                Source = assetSource
            };

            return result;
        }

        /// <summary>
        /// Returns the queried categories plus every known category the query did not hit, sorted
        /// into a single list for display.
        /// </summary>
        private IReadOnlyList<QueryGroupSnapshot> BuildCategoryList(IEnumerable<QueryGroupSnapshot> queriedCategories, IEnumerable<QueryHitGroup> allCategories, Guid? selectedCategory)
        {
            // queriedCategories is a lazy Select, so each Any call re-runs that projection;
            // categories without hits get Count 0 and are active only if they are the selected
            // category.
            var additionalCategories = allCategories.Where(c => !queriedCategories.Any(qc => qc.Id == c.Identifier)).Select(r => new QueryGroupSnapshot
            {
                Id = r.Identifier,
                Name = r.Name,
                Count = 0,
                IsActive = r.Identifier == selectedCategory,
            });

            // Descending on a bool puts the group with the empty id first (true before false),
            // then orders the rest by name: [Walls, empty-id, Doors] becomes [empty-id, Doors,
            // Walls].
            var categories = queriedCategories.Concat(additionalCategories).OrderByDescending(c => c.Id == Guid.Empty).ThenBy(c => c.Name).ToList();

            var queriedFirstCategoryId = categories.FirstOrDefault()?.Id;

            if (queriedFirstCategoryId != Guid.Empty)
            {
                var uncategorizedCategory = allCategories.SingleOrDefault(c => c.Identifier == Guid.Empty);

                if (uncategorizedCategory != null && uncategorizedCategory.Hits > 0)
                {
                    categories.Insert(0, new QueryGroupSnapshot
                    {
                        Id = Guid.Empty,
                        Name = Library_CustomAssets_UncategorizedCategory_Name,
                        Count = uncategorizedCategory.Hits
                    });
                }
            }

            return categories;
        }

        #endregion Methods
    }
}
