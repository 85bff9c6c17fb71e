/*
 * Serves asset, variant, category and tag queries from an in-memory collection of asset responses,
 * and answers each async interface call synchronously with a completed task. The constructors
 * build a list plus Guid-keyed dictionaries for assets and variants. Query narrows assets by
 * variant ids, tags and search text, counts hits per category and tag, then filters by category
 * and sorts. Add and Remove change the shared list and asset dictionary and raise AssetsChanged.
 * Category, tag and renderer-data queries need the fuller constructor; with the short one they
 * throw InvalidOperationException.
 */
using Eltador.Localization.Dto;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Variants;
using Eltador.Comparers;
using Eltador.EltadorSettings.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetsModernApi
{
    public class LocalAssetSource : AssetQueryExecutorBase, IAssetQueryExecutor, ICategoryQueryExecutor
    {
        public event EventHandler AssetsChanged;

        private readonly List<AssetResponse> _allAssets;
        private readonly AssetCategory[] _categories;
        /// <summary>
        /// Maps each category Guid to its position in the sorted _categories. Query uses it as an
        /// integer sort key, and Add uses it to reject assets of unknown categories.
        /// </summary>
        private readonly IReadOnlyDictionary<Guid, int> _categoriesOrder;
        private readonly AssetTag[] _tags;
        private readonly Dictionary<Guid, AssetResponse> _lookup;
        /// <summary>
        /// Variant-id filtering resolves a variant's AssetGuid back to its asset through _lookup.
        /// </summary>
        private readonly Dictionary<Guid, VariantResponse> _variantLookup;
        private readonly string _rendererDataDirectory;
        private readonly AlphaNumericalComparer _nameComparer;

        /// <summary>
        /// Sets only the asset collections, so categories, tags, comparer and renderer directory
        /// stay null. ToDictionary throws if two assets, or two variants, share a Guid.
        /// assetResponses is enumerated three times.
        /// </summary>
        public LocalAssetSource(IEnumerable<AssetResponse> assetResponses, ILanguagesProvider languagesProvider)
            : base(languagesProvider)
        {
            _allAssets = assetResponses.ToList();
            _lookup = assetResponses.ToDictionary(m => m.Guid);
            _variantLookup = assetResponses
                .SelectMany(asset => asset.Variants)
                .ToDictionary(variant => variant.Guid);
        }

        public LocalAssetSource(
            IEnumerable<AssetResponse> assetResponses,
            IEnumerable<AssetCategory> categories,
            IEnumerable<AssetTag> tags,
            string sourceDirectory,
            ILanguagesProvider languagesProvider)
            : this(assetResponses, languagesProvider)
        {
            _nameComparer = new AlphaNumericalComparer(QueryLanguage, false);
            // Categories are sorted once, by localized display name with the alphanumerical
            // comparer. That order is what category-sorted results and QueryCategoriesAsync
            // return.
            _categories = categories.OrderBy(c => GetDisplayString(c.Name), _nameComparer).ToArray();
            _categoriesOrder = _categories.Select((c, i) => (Category: c, Index: i)).ToDictionary(t => t.Category.Guid, t => t.Index);
            _tags = tags.ToArray();
            // Renderer archives are looked up under a RendererData subfolder of sourceDirectory.
            _rendererDataDirectory = Path.Combine(sourceDirectory, "RendererData");
        }

        public LocalAssetQueryResult Query(string searchTerms, Guid? category, IEnumerable<Guid> tags, IEnumerable<Guid> variantIds, bool includeSiblingVariants)
        {
            // When filtering by variants, expand any asset containing those variants, and delete all other variants
            IEnumerable<AssetResponse> mergedItems = _allAssets;
            // A non-null variantIds turns filtering on even when it is empty, and then no asset
            // survives.
            var filterByVariants = variantIds != null;
            if (filterByVariants)
            {
                // Unknown variant ids are skipped. Example: ids of variants v1 and v2 of asset A
                // and v3 of asset B yield A and B once each, because Distinct drops the repeated
                // asset Guid.
                mergedItems = variantIds
                    .Where(_variantLookup.ContainsKey)
                    .Select(g => _variantLookup[g])
                    .Select(v => v.AssetGuid).Distinct()
                    .Where(_lookup.ContainsKey)
                    .Select(assetGuid => _lookup[assetGuid]);
            }

            var filterByTags = tags?.Any() == true;
            var filterBySearchTerms = !string.IsNullOrEmpty(searchTerms);

            // With includeSiblingVariants, each surviving asset keeps all its variants. Otherwise
            // only variants passing every active filter remain, and assets left with none are
            // dropped. Kept assets are replaced through CopyWithVariants with the kept variants.
            if (filterByVariants || filterByTags || filterBySearchTerms)
            {
                // Filter variants; remove assets without matching variants
                mergedItems = mergedItems.Select(asset => new
                    {
                        Asset = asset,
                        Variants = includeSiblingVariants
                            ? asset.Variants.ToArray()
                            : asset.Variants.Where(v => (!filterByVariants || variantIds.Contains(v.Guid))
                                && (!filterByTags || VariantHasAllTags(v, tags))
                                && (!filterBySearchTerms || VariantMatchesSearchTerms(v, searchTerms))).ToArray()
                    })
                    .Where(item => item.Variants.Length > 0)
                    .Select(item => item.Asset.CopyWithVariants(item.Variants));
            }

            // Calculate result set
            var categoryHits = mergedItems
                .GroupBy(asset => asset.CategoryGuid)
                .ToDictionary(
                    group => group.Key,
                    group => group.Sum(asset => asset.Variants.Count));
            // Category hits are variant totals counted before the category filter, so each
            // category shows how many variants it would yield. A requested category with no hits
            // is still reported, with 0.
            if (category != null && !categoryHits.ContainsKey(category.Value))
            {
                categoryHits[category.Value] = 0;
            }

            if (category != null)
            {
                mergedItems = mergedItems.Where(asset => asset.CategoryGuid == category);
            }

            // Tag hits are counted after the category filter, one per variant carrying the tag.
            // Requested tags with no hits are added below with 0.
            var tagHits = mergedItems.SelectMany(asset => asset.Variants)
                .Where(v => v.TagGuids != null)
                .SelectMany(variant => variant.TagGuids)
                .GroupBy(tagGuid => tagGuid)
                .ToDictionary(group => group.Key, group => group.Count());
            foreach (var tagGuid in tags?.Where(g => !tagHits.ContainsKey(g)) ?? Enumerable.Empty<Guid>())
            {
                tagHits[tagGuid] = 0;
            }

            // _categories is non-null only with the fuller constructor. Results sort by category
            // position, then by the first variant's display name. Indexing _categoriesOrder throws
            // KeyNotFoundException for an asset whose category is not listed.
            if (_categories != null)
            {
                mergedItems = mergedItems
                    .OrderBy(mr => _categoriesOrder[mr.CategoryGuid])
                    .ThenBy(mr => GetDisplayString(mr.Variants.First().Name), _nameComparer);
            }
            else
            {
                // Without categories, only the first variant's display name orders the assets.
                mergedItems = mergedItems.OrderBy(mr => GetDisplayString(mr.Variants.First().Name), _nameComparer);
            }

            // ToArray materialises the sorted sequence before it is handed to the result.
            return new LocalAssetQueryResult(mergedItems.ToArray(), categoryHits, tagHits);
        }

        /// <summary>
        /// Returns false, without raising AssetsChanged, when this exact instance is already held.
        /// A different instance with the same Guid replaces the old one through Remove, so
        /// AssetsChanged fires twice.
        /// </summary>
        public bool Add(AssetResponse assetResponse)
        {
            if (_lookup.ContainsKey(assetResponse.Guid))
            {
                if (ReferenceEquals(_lookup[assetResponse.Guid], assetResponse))
                {
                    return false;
                }

                Remove(assetResponse.Guid);
            }

            // With the short constructor _categoriesOrder is null, so the conditional access
            // yields null. Null is not equal to false, so any category is accepted.
            if (_categoriesOrder?.ContainsKey(assetResponse.CategoryGuid) == false)
            {
                throw new NotSupportedException("Introducing new categories is not supported.");
            }

            _allAssets.Add(assetResponse);
            _lookup[assetResponse.Guid] = assetResponse;
            // Existing entries for the same variant Guids are overwritten.
            foreach (var variant in assetResponse.Variants)
            {
                _variantLookup[variant.Guid] = variant;
            }
            AssetsChanged?.Invoke(this, EventArgs.Empty);

            return true;
        }

        /// <summary>
        /// Returns false for an unknown id, and then no event is raised.
        /// </summary>
        public bool Remove(Guid id)
        {
            if (_lookup.TryGetValue(id, out var asset))
            {
                _allAssets.Remove(asset);
                _lookup.Remove(id);
                AssetsChanged?.Invoke(this, EventArgs.Empty);
                return true;
            }

            return false;
        }

        Task<AssetQueryResult> IAssetQueryExecutor.QueryAsync(string searchTerms, Guid? category, IEnumerable<Guid> tags, IEnumerable<Guid> variantIds, CancellationToken cancellationToken)
        {
            // The explicit interface query never keeps sibling variants, so only matching variants
            // come back.
            return Task.FromResult<AssetQueryResult>(Query(searchTerms, category, tags, variantIds, false));
        }

        public Task<AssetQueryResult> QueryParentAssetsAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        {
            // Keeps sibling variants, so each parent asset is returned with all its variants.
            return Task.FromResult<AssetQueryResult>(Query(null, null, null, variantIds, true));
        }

        public Task<AssetQueryResult> QueryAllAssetsAsync(CancellationToken cancellationToken = default)
        {
            // With no filters, filtering is skipped and every asset comes back with all variants,
            // sorted.
            return Task.FromResult<AssetQueryResult>(Query(null, null, null, null, true));
        }

        public Task<ICollection<AssetRenderDataResponse>> QueryRendererDataAsync(IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        {
            if (_rendererDataDirectory == null)
            {
                throw new InvalidOperationException("This local asset source does not provide renderer data.");
            }

            ICollection<AssetRenderDataResponse> results = new List<AssetRenderDataResponse>();
            // Requested variants are deduplicated, unknown ids are skipped, and the rest are
            // grouped by asset. This gives one response per asset, in order of first appearance.
            // Example: ids v1, v3, v1, with v1 in A and v3 in B, yield A with v1 and B with v3.
            foreach (var variantGrouping in variantIds.Distinct()
                .Where(_variantLookup.ContainsKey)
                .Select(id => _variantLookup[id])
                .GroupBy(v => v.AssetGuid))
            {
                if (!_lookup.TryGetValue(variantGrouping.Key, out var asset))
                {
                    throw new InvalidOperationException($"Missing asset metadata for '{variantGrouping.Key}'.");
                }

                // RenderDataUrl is a file path of the form
                // sourceDirectory/RendererData/assetGuid.zip.
                results.Add(new AssetRenderDataResponse
                {
                    Guid = variantGrouping.Key,
                    Revision = asset.Revision,
                    RenderDataUrl = Path.Combine(_rendererDataDirectory, $"{variantGrouping.Key}.zip"),
                    Variants = variantGrouping
                        .Select(m => new RenderVariantResponse
                        {
                            Guid = m.Guid,
                            Attributes = m.Attributes,
                            Order = m.Order
                        })
                        .ToList()
                });
            }

            return Task.FromResult(results);
        }

        /// <summary>
        /// Returns variant Guids rather than assets. The category filter is applied before variant
        /// filtering, and there are no hit counts and no sorting. Order follows the stored assets,
        /// or the asset order derived from variantIds.
        /// </summary>
        public Task<ICollection<Guid>> QueryIdsAsync(string searchTerms, Guid? category, IEnumerable<Guid> tags, IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
        {
            IEnumerable<AssetResponse> mergedItems = _allAssets;

            var filterByVariants = variantIds != null;
            if (filterByVariants)
            {
                mergedItems = variantIds
                    .Where(_variantLookup.ContainsKey)
                    .Select(g => _variantLookup[g])
                    .Select(variant => variant.AssetGuid)
                    .Distinct()
                    .Where(_lookup.ContainsKey)
                    .Select(assetGuid => _lookup[assetGuid]);
            }

            if (category != null)
            {
                mergedItems = mergedItems.Where(asset => asset.CategoryGuid == category);
            }

            var variants = mergedItems.SelectMany(asset => asset.Variants);

            var filterByTags = tags?.Any() == true;
            var filterBySearchTerms = !string.IsNullOrEmpty(searchTerms);

            if (filterByVariants || filterByTags || filterBySearchTerms)
            {
                // ToArray fixes the filtered variant set here, so the filter lambdas run once per
                // variant.
                variants = variants.Where(v => (!filterByVariants || variantIds.Contains(v.Guid))
                    && (!filterByTags || VariantHasAllTags(v, tags))
                    && (!filterBySearchTerms || VariantMatchesSearchTerms(v, searchTerms))).ToArray();
            }

            return Task.FromResult<ICollection<Guid>>(variants.Select(v => v.Guid).ToArray());
        }

        public Task<ICollection<AssetCategory>> QueryCategoriesAsync(
            IEnumerable<Guid> categoryIds,
            CancellationToken cancellationToken = default)
        {
            if (_categories == null)
            {
                throw new InvalidOperationException("This local asset source does not provide category data.");
            }

            return Task.FromResult(LookupQueryGroupItems(categoryIds, _categories));
        }

        public Task<ICollection<AssetTag>> QueryTagsAsync(
            IEnumerable<Guid> tagIds,
            CancellationToken cancellationToken = default)
        {
            if (_tags == null)
            {
                throw new InvalidOperationException("This local asset source does not provide tag data.");
            }

            return Task.FromResult(LookupQueryGroupItems(tagIds, _tags));
        }

        private static ICollection<T> LookupQueryGroupItems<T>(IEnumerable<Guid> ids, IEnumerable<T> source)
            where T : IQueryGroupItem
        {
            IEnumerable<T> filteredSource = source;

            // Null or empty ids return every item in source order. Otherwise a HashSet makes each
            // membership check constant time and ignores duplicate ids.
            if (ids?.Any() == true)
            {
                var lookup = new HashSet<Guid>(ids);
                filteredSource = filteredSource.Where(i => lookup.Contains(i.Guid));
            }

            return filteredSource.ToArray();
        }

        private bool VariantMatchesSearchTerms(VariantResponse variant, string searchTerms)
        {
            // Culture-aware, case-insensitive substring match in QueryLanguage against the
            // localized name. For example, "oak" matches "Dark Oak Table".
            return (QueryLanguage.CompareInfo.IndexOf(
                GetDisplayString(variant.Name),
                searchTerms,
                CompareOptions.IgnoreCase) != -1);
        }

        private static bool VariantHasAllTags(VariantResponse variant, IEnumerable<Guid> tags)
        {
            // Requires every requested tag, since Except leaves the tags the variant lacks.
            // Example: tags {t1, t2} against variant tags {t1} leave t2, so the result is false.
            // Variants without a tag list never match.
            return variant.TagGuids != null && !tags.Except(variant.TagGuids).Any();
        }
    }
}
