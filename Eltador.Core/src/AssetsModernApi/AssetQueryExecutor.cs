using Eltador.AssetDeployment.Clients;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Categories;
using Eltador.AssetDeployment.Dtos.Tags;
using Eltador.AssetDeployment.Dtos.Variants;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Eltador.EltadorSettings.Setting;

namespace Eltador.AssetsModernApi
{
    /// <summary>
    /// Queries the asset service. While offline assets are on, the offline catalogue
    /// (<see cref="ILocalAssetSourceFactory.FromOfflineAssets"/>) answers instead; it is read once and
    /// kept in memory until <see cref="Invalidate"/>.
    /// </summary>
    public class AssetQueryExecutor : AssetQueryExecutorBase, IAssetQueryExecutor, IOfflineAssetMemoryCache
    {
        private readonly IAssetApiClient _assetApiClient;
        private readonly IAssetRenderDataApiClient _assetRenderDataApiClient;
        private readonly ITagApiClient _tagApiClient;
        private readonly CategoryQueryExecutor _categoryQueryExecutor;
        private readonly ILocalAssetSourceFactory _localAssetSourceFactory;
        private readonly SettingsDataProvider _settingsDataProvider;
        private readonly object _lock = new object();
        private LocalAssetSource _offlineSource;

        public AssetQueryExecutor(IAssetApiClient assetApiClient, IAssetRenderDataApiClient assetRenderDataApiClient,
            ITagApiClient tagApiClient, CategoryQueryExecutor categoryQueryExecutor,
            ILocalAssetSourceFactory localAssetSourceFactory, SettingsDataProvider settingsDataProvider,
            ILanguagesProvider languagesProvider)
            : base(languagesProvider)
        {
            _assetApiClient = assetApiClient;
            _assetRenderDataApiClient = assetRenderDataApiClient;
            _tagApiClient = tagApiClient;
            _categoryQueryExecutor = categoryQueryExecutor;
            _localAssetSourceFactory = localAssetSourceFactory;
            _settingsDataProvider = settingsDataProvider;
        }

        /// <summary>
        /// The offline catalogue while offline assets are on, else null.
        /// </summary>
        private IAssetQueryExecutor OfflineSource
        {
            get
            {
                if (!_settingsDataProvider.CurrentSettingsData.GetValue<UseOfflineAssets, bool>())
                {
                    return null;
                }

                lock (_lock)
                {
                    return _offlineSource ??= _localAssetSourceFactory.FromOfflineAssets();
                }
            }
        }

        public void Invalidate()
        {
            lock (_lock)
            {
                _offlineSource = null;
            }
        }

        public Task<ICollection<AssetCategory>> QueryCategoriesAsync(IEnumerable<Guid> categoryIds, CancellationToken cancellationToken = default)
        {
            return OfflineSource?.QueryCategoriesAsync(categoryIds, cancellationToken)
                   ?? _categoryQueryExecutor.QueryCategoriesAsync(categoryIds, cancellationToken);
        }

        /// <summary>
        /// The service filters by name, category and tags; with variant ids only the assets holding
        /// them are kept, with just those variants.
        /// </summary>
        public async Task<AssetQueryResult> QueryAsync(string searchTerms, Guid? category, IEnumerable<Guid> tags,
            IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        {
            if (OfflineSource is { } offline)
            {
                return await offline.QueryAsync(searchTerms, category, tags, variantIds, cancellationToken).ConfigureAwait(false);
            }

            var request = new QueryMetadataRequest
            {
                Name = string.IsNullOrEmpty(searchTerms) ? null : searchTerms,
                Category = category == null ? null : new FilterCategoryRequest { Guids = category.Value },
                Tag = tags?.Any() == true ? new FilterTagRequest { Guids = new WebServices.OneOrMany<Guid>(tags) } : null
            };
            QueryAssetResponse response = await _assetApiClient.QueryAsync(request, cancellationToken).ConfigureAwait(false);
            ICollection<AssetResponse> assets = response.Values ?? Array.Empty<AssetResponse>();
            if (variantIds != null)
            {
                var wanted = new HashSet<Guid>(variantIds);
                assets = assets
                    .Select(asset => asset.CopyWithVariants(asset.Variants.Where(v => wanted.Contains(v.Guid)).ToList()))
                    .Where(asset => asset.Variants.Count > 0)
                    .ToArray();
            }

            return new LocalAssetQueryResult(assets,
                new Dictionary<Guid, int>(response.CategoryHits ?? new Dictionary<Guid, int>()),
                new Dictionary<Guid, int>(response.TagHits ?? new Dictionary<Guid, int>()));
        }

        public async Task<AssetQueryResult> QueryParentAssetsAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        {
            if (OfflineSource is { } offline)
            {
                return await offline.QueryParentAssetsAsync(variantIds, cancellationToken).ConfigureAwait(false);
            }

            var wanted = new HashSet<Guid>(variantIds);
            AssetQueryResult all = await QueryAllAssetsAsync(cancellationToken).ConfigureAwait(false);
            AssetResponse[] parents = (await all.GetAllDataAsync(cancellationToken).ConfigureAwait(false))
                .Where(asset => asset.Variants.Any(v => wanted.Contains(v.Guid)))
                .ToArray();
            return new LocalAssetQueryResult(parents, new Dictionary<Guid, int>(), new Dictionary<Guid, int>());
        }

        public Task<AssetQueryResult> QueryAllAssetsAsync(CancellationToken cancellationToken = default)
        {
            return QueryAsync(null, null, null, null, cancellationToken);
        }

        public async Task<ICollection<Guid>> QueryIdsAsync(string searchTerms, Guid? category, IEnumerable<Guid> tags,
            IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        {
            if (OfflineSource is { } offline)
            {
                return await offline.QueryIdsAsync(searchTerms, category, tags, variantIds, cancellationToken).ConfigureAwait(false);
            }

            AssetQueryResult result = await QueryAsync(searchTerms, category, tags, variantIds, cancellationToken).ConfigureAwait(false);
            return (await result.GetAllDataAsync(cancellationToken).ConfigureAwait(false))
                .SelectMany(asset => asset.Variants)
                .Select(variant => variant.Guid)
                .ToArray();
        }

        /// <summary>
        /// One entry per parent asset of the variants; the entry lists the requested variants.
        /// </summary>
        public async Task<ICollection<AssetRenderDataResponse>> QueryRendererDataAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        {
            if (OfflineSource is { } offline)
            {
                return await offline.QueryRendererDataAsync(variantIds, cancellationToken).ConfigureAwait(false);
            }

            Guid[] wanted = variantIds.Distinct().ToArray();
            AssetQueryResult parentsResult = await QueryParentAssetsAsync(wanted, cancellationToken).ConfigureAwait(false);
            Dictionary<Guid, AssetResponse> parents = (await parentsResult.GetAllDataAsync(cancellationToken).ConfigureAwait(false))
                .ToDictionary(asset => asset.Guid);
            if (parents.Count == 0)
            {
                return new List<AssetRenderDataResponse>();
            }

            ICollection<AssetRenderDataResponse> responses = await _assetRenderDataApiClient
                .GetRangeAsync(parents.Keys, cancellationToken).ConfigureAwait(false);
            foreach (AssetRenderDataResponse response in responses)
            {
                response.Variants = parents[response.Guid].Variants
                    .Where(v => wanted.Contains(v.Guid))
                    .Select(v => new RenderVariantResponse { Guid = v.Guid, Attributes = v.Attributes, Order = v.Order })
                    .ToList();
            }

            return responses;
        }

        public async Task<ICollection<AssetTag>> QueryTagsAsync(IEnumerable<Guid> tagIds, CancellationToken cancellationToken = default)
        {
            if (OfflineSource is { } offline)
            {
                return await offline.QueryTagsAsync(tagIds, cancellationToken).ConfigureAwait(false);
            }

            ICollection<TagResponse> responses = await (tagIds?.Any() == true
                ? _tagApiClient.GetRangeAsync(tagIds, cancellationToken)
                : _tagApiClient.GetAllAsync(cancellationToken)).ConfigureAwait(false);
            return responses.Select(tag => new AssetTag { Guid = tag.Guid, Name = tag.Name }).ToArray();
        }
    }
}
