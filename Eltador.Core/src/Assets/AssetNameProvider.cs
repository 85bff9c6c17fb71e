/*
 * Maps asset references to display names and returns whatever it has gathered. References are
 * grouped by source. A remote group, when legacy offline assets are off, is answered by one query
 * through the asset query executor. Every other group goes through a definition loader resolved
 * for its source, one definition per reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Variants;
using Eltador.AssetsModernApi;
using AssetQueryResult = Eltador.AssetsModernApi.AssetQueryResult;
using AssetReference = Eltador.Cad.Assets.AssetReference;

namespace Eltador.Assets
{
    /// <summary>
    /// Provider class to fetch Names of assets
    /// </summary>
    public class AssetNameProvider : IAssetNameProvider
    {
        private readonly IAssetComponentResolver _assetComponentResolver;
        private readonly IAssetQueryExecutor _assetQueryExecutor;
        private readonly IAssetLibrarySourceState _assetLibrarySourceState;
        private readonly ILogger _logger;

        public AssetNameProvider(
            IAssetComponentResolver assetComponentResolver,
            IAssetQueryExecutor assetQueryExecutor,
            IAssetLibrarySourceState assetLibrarySourceState,
            ILogger logger)
        {
            _assetComponentResolver = assetComponentResolver;
            _assetQueryExecutor = assetQueryExecutor;
            _assetLibrarySourceState = assetLibrarySourceState;
            _logger = logger;
        }

        /// <summary>
        /// Get Names for Assets
        /// </summary>
        public async Task<Dictionary<AssetReference, string>>
            TryGetNamesAsync(IEnumerable<AssetReference> assets, CancellationToken cancellationToken)
        {
            // Filled in place, so entries added before a failure survive the catch below and are
            // still returned.
            var result = new Dictionary<AssetReference, string>();

            try
            {
                var groupedAssetsBySource = assets.GroupBy(x => x.AssetSource);
                foreach (var groupedAsset in groupedAssetsBySource)
                {
                    // Remote references with the legacy offline flag set fall through to the
                    // definition-loader path, like any other source.
                    if (groupedAsset.Key == Cad.Assets.AssetSourceType.Remote && !_assetLibrarySourceState.UseLegacyOfflineAssets)
                    {
                        // One query carries all variant ids of the group: remote references A and
                        // B lead to a single query for both ids, not two.
                        var queryResult = await _assetQueryExecutor.QueryAsync(
                            searchTerms: null, category: null, tags: null, variantIds: groupedAsset.Select(i => i.Id),
                            cancellationToken: cancellationToken).ConfigureAwait(false);

                        var assetResponses = await queryResult.GetAllDataAsync(cancellationToken).ConfigureAwait(false);

                        foreach (AssetResponse responseForAsset in assetResponses)
                        {
                            foreach (VariantResponse variant in responseForAsset.Variants)
                            {
                                // The key is rebuilt from the returned variant's id and the
                                // group's source rather than taken from the input, so every
                                // variant listed in each response gets an entry.
                                var assetReference = new AssetReference()
                                {
                                    Id = variant.Guid!,
                                    AssetSource = groupedAsset.Key
                                };
                                result[assetReference] = _assetQueryExecutor.GetDisplayString(variant.Name!)!;
                            }
                        }

                        continue;
                    }

                    // The cast turns the CAD-side source kind into this namespace's source type,
                    // which the resolver takes.
                    var assetDefinitionLoader = _assetComponentResolver.ResolveAssetDefinitionLoader((AssetSourceType)groupedAsset.Key);

                    foreach (var asset in groupedAsset)
                    {
                        var definition = await assetDefinitionLoader.GetDefinitionAsync(asset.Id, cancellationToken: cancellationToken).ConfigureAwait(false);
                        // The indexer overwrites instead of throwing, so a reference given twice
                        // is loaded twice but stored once.
                        result[asset] = definition.Name;
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellation is caught here too, so a cancelled call returns a partial
                // dictionary instead of throwing.
                _logger.LogException(e);
            }

            return result;
        }
    }
}
