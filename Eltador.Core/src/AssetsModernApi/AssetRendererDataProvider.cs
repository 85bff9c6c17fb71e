/*
 * Serves renderer data for assets. It downloads zipped render data into a per-asset folder under a
 * temp cache directory, maps variant ids to asset ids, and loads and caches parsed asset
 * definitions. DownloadAssetsToCacheAsync queries render data for variant ids, extracts each
 * changed asset in parallel, evicts its cached definition and records variant-to-asset mappings.
 * FindAssetId uses those mappings and, on a miss, scans the cache folders, loading definitions
 * through GetAssetRendererDefinition. The path getters build file locations from the resolved
 * asset id, and the definition cache is cleared whenever the asset library source configuration
 * changes.
 */
using Eltador.Assets;
using Eltador.Cad.Assets;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Network;
using Eltador.Renderer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.AssetsModernApi;

public sealed class AssetRendererDataProvider : IAssetRendererDefinitionProvider, IAssetRendererDataProvider
{
    /// <summary>
    /// Each downloaded asset gets a subfolder named by its asset Guid, holding the definition file,
    /// glTF models named by variant id, and the Revision.txt that the download step reads.
    /// </summary>
    public static readonly string CacheDirectory = Path.Combine(TempPath.GetTempPath(), "Eltador", "Assets", "Data");

    /// <summary>
    /// Null results from Load are stored too, so a missing definition stays null until its entry is
    /// evicted after a download or the cache is cleared on a source configuration change.
    /// </summary>
    private readonly ConcurrentDictionary<(Guid Id, AssetSourceType Source), Asset> _cache = new();
    /// <summary>
    /// Maps a remote variant id to its owning asset id; downloads and folder scans fill it, and the
    /// configuration event does not clear it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Guid> _assetLookupCache = new();

    private readonly IHttpProvider _httpProvider;
    private readonly IAssetQueryExecutor _assetQueryExecutor;
    private readonly ZipArchiveExtractor _zipArchiveExtractor;
    private readonly ILogger _logger;

    private readonly IFileSystemProvider _fileSystemProvider;
    /// <summary>
    /// The component resolver is only asked for the local file provider when a local definition
    /// path is first requested.
    /// </summary>
    private readonly Lazy<IAssetFileProvider> _localAssetFileProvider;

    public AssetRendererDataProvider(IFileSystemProvider fileSystemProvider, IAssetLibrarySourceState assetLibrarySourceState,
            IAssetComponentResolver assetComponentResolver, IHttpProvider httpProvider,
            IAssetQueryExecutor assetQueryExecutor, ZipArchiveExtractor zipArchiveExtractor, ILogger logger)
    {
        _fileSystemProvider = fileSystemProvider;
        _localAssetFileProvider = new Lazy<IAssetFileProvider>(
                () => assetComponentResolver.ResolveAssetFileProvider(Eltador.Assets.AssetSourceType.LOCAL));

        // Dropping parsed definitions here makes them be reread from disk after the library
        // sources change.
        assetLibrarySourceState.LibrarySourceConfigurationChanged += (_, _) => _cache.Clear();

        _httpProvider = httpProvider;
        _assetQueryExecutor = assetQueryExecutor;
        _zipArchiveExtractor = zipArchiveExtractor;
        _logger = logger;
    }

    /// <summary>
    /// Returns the owning asset id, or null when no cached download lists the variant. Remote
    /// lookups try the lookup cache first and then scan every Guid-named cache folder, recording
    /// each variant seen so later calls for sibling variants skip the scan.
    /// </summary>
    public Guid? FindAssetId(AssetModelKey modelKey)
    {
        // For local assets the variant id is equal the asset id.
        if (modelKey.Source == AssetSourceType.Local)
        {
            return modelKey.VariantId;
        }

        // Serialises the scans so concurrent misses do not walk the cache directory together; the
        // writes in DownloadAssetsToCacheAsync do not take this lock.
        lock (_assetLookupCache)
        {
            if (_assetLookupCache.TryGetValue(modelKey.VariantId, out Guid assetId))
            {
                return assetId;
            }

            if (!_fileSystemProvider.DirectoryExists(CacheDirectory))
            {
                return null;
            }

            // Some system information about the downloaded assets such as their ids is encoded in the definition 
            // file name and the containing folder. Unfortunately, the rendering pipeline does not always provide 
            // its calls with asset information such that only the variant id is known. 
            // Therefore, we need to scan through all downloaded assets to find the right information. 
            // As this is a potentially expensive operation, we cache the results for later use.
            foreach (string assetFolder in _fileSystemProvider.GetDirectories(CacheDirectory))
            {
                // Folders whose names are not Guids are skipped.
                if (!Guid.TryParse(Path.GetFileName(assetFolder), out Guid downloadedAssetId))
                {
                    continue;
                }

                // Goes through the definition cache, so a definition parsed during this scan is
                // reused by later calls.
                Asset asset = GetAssetRendererDefinition(downloadedAssetId, AssetSourceType.Remote);
                if (asset != null)
                {
                    foreach (AssetVariant variant in asset.Variants)
                    {
                        // Variants before the match are recorded, but later variants of the same
                        // asset are not, because the method returns at the match.
                        _assetLookupCache[variant.Id] = downloadedAssetId;
                        if (variant.Id == modelKey.VariantId) // we have found the correct lookup information
                        {
                            return downloadedAssetId;
                        }
                    }
                }
                else
                {
                    // Without a definition file, variant ids come from glTF names in the folder
                    // root, such as a variant Guid plus ".gltf". Names that are not Guids are
                    // ignored, and the ids found are only recorded for later lookups.
                    foreach (string _ in _fileSystemProvider.EnumerateFiles(assetFolder, "*.gltf",
                            SearchOption.TopDirectoryOnly))
                    {
                        if (Guid.TryParse(Path.GetFileNameWithoutExtension(_), out Guid downloadedVariantId))
                        {
                            _assetLookupCache[downloadedVariantId] = downloadedAssetId;
                        }
                    }
                }
            }

            // Reached when no folder's definition lists the variant, including when the cache
            // directory has no asset folders.
            return null;
        }
    }

    /// <summary>
    /// Returns a map from each requested variant to its asset, plus the ids that failed. If the
    /// query itself throws, the map is empty and every requested variant id is reported as failed.
    /// </summary>
    public async Task<IAssetRendererDataProvider.AssetDownloadResult> DownloadAssetsToCacheAsync(
            IEnumerable<Guid> variantIds, CancellationToken cancellationToken = default)
    {
        // Duplicates are removed before the query; for example, ids [A, A, B] send [A, B].
        Guid[] distinctVariantIds = variantIds.Distinct().ToArray();

        ICollection<AssetDeployment.Dtos.Assets.AssetRenderDataResponse> responses;
        try
        {
            responses = await _assetQueryExecutor.QueryRendererDataAsync(distinctVariantIds, cancellationToken)
                                                 .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.LogException(e, "Failed to query assets");
            return new IAssetRendererDataProvider.AssetDownloadResult(new Dictionary<Guid, Guid>(), distinctVariantIds);
        }

        ConcurrentBag<Guid> failed = new();
        // Task.Run keeps the blocking Parallel.ForEach off the caller's thread. Each response is
        // handled on its own, and a failure in one does not stop the others.
        await Task.Run(() => Parallel.ForEach(responses, response =>
        {
            string assetFolder = Path.Combine(CacheDirectory, response.Guid.ToString());

            try
            {
                // If Revision.txt holds the same integer as the server revision, the folder is
                // left untouched. A missing, unreadable or non-numeric file leads to a fresh
                // download.
                string revisionFile = Path.Combine(assetFolder, "Revision.txt");
                if (_fileSystemProvider.Exists(revisionFile) &&
                    int.Parse(_fileSystemProvider.ReadAllText(revisionFile)) == response.Revision)
                {
                    return; // no need to update if local revision is up to date
                }
            }
            catch
            {
                // do nothing (it is fine to redownload the assets if there is no revision file due to any error)
            }

            try
            {
                var uri = new Uri(response.RenderDataUrl);

                Stream stream;
                if (uri.IsFile)
                {
                    // The file branch takes no token, so cancellation is checked once before the
                    // file is opened.
                    cancellationToken.ThrowIfCancellationRequested();
                    stream = _fileSystemProvider.OpenRead(uri.LocalPath);
                }
                else
                {
                    // Blocks on the asynchronous HTTP calls because the Parallel.ForEach body is
                    // synchronous.
                    stream = _httpProvider.GetAsync(uri, cancellationToken).GetAwaiter().GetResult().Content
                                          .ReadAsStreamAsync().GetAwaiter().GetResult();
                }

                using (stream)
                {
                    // Extracts into the asset's cache folder, where the path getters look for the
                    // definition and glTF files.
                    _zipArchiveExtractor.ExtractAll(stream, assetFolder);
                }

                // Evicts the old parsed definition so the next GetAssetRendererDefinition call
                // rereads the new files.
                _cache.TryRemove((response.Guid, AssetSourceType.Remote), out _);
            }
            catch (Exception e)
            {
                _logger.LogException(e, $"Failed to download renderer data for asset {response.Guid}.");
                // Records the asset id, not variant ids as the query-failure result does.
                failed.Add(response.Guid);
            }
        })).ConfigureAwait(false);

        // Maps only requested variants whose asset did not fail; assets skipped as up to date
        // count as successful. Each mapping also goes into the lookup cache, so FindAssetId can
        // answer without scanning.
        Dictionary<Guid, Guid> assetLookup = new();
        foreach (AssetDeployment.Dtos.Assets.AssetRenderDataResponse response in responses)
        {
            foreach (AssetDeployment.Dtos.Variants.RenderVariantResponse variant in response.Variants.Where(
                    v => distinctVariantIds.Contains(v.Guid) && !failed.Contains(response.Guid)))
            {
                _assetLookupCache[variant.Guid] = response.Guid;
                assetLookup[variant.Guid] = response.Guid;
            }
        }

        return new IAssetRendererDataProvider.AssetDownloadResult(assetLookup, failed.ToArray());
    }

    /// <summary>
    /// Returns the definition path, or the variant's glTF path when only the model exists; if
    /// neither exists, the definition path is still returned. An unresolved asset id falls back to
    /// the variant id, which equals the asset id for local assets.
    /// </summary>
    public string GetPathToCachedAssetRendererData(AssetModelKey modelKey)
    {
        Guid assetId = FindAssetId(modelKey) ?? modelKey.VariantId;
        string path = Path.Combine(CacheDirectory, assetId.ToString(),
                AssetPackageSerializer.GetAssetDefinitionFilename(assetId));
        if (!_fileSystemProvider.Exists(path))
        {
            string modelPath = GetPathToCachedAssetGltfModel(assetId, modelKey.VariantId);
            if (_fileSystemProvider.Exists(modelPath))
            {
                return modelPath;
            }
        }

        return path;
    }

    /// <summary>
    /// Resolves the asset folder the same way and builds the path without checking that the file
    /// exists.
    /// </summary>
    public string GetPathToCachedAssetGltfModel(AssetModelKey modelKey)
    {
        Guid assetId = FindAssetId(modelKey) ?? modelKey.VariantId;
        return GetPathToCachedAssetGltfModel(assetId, modelKey.VariantId);
    }

    /// <summary>
    /// Under concurrent first access GetOrAdd may call Load more than once, but only one result is
    /// stored.
    /// </summary>
    public Asset GetAssetRendererDefinition(Guid assetId, AssetSourceType source) =>
            _cache.GetOrAdd((assetId, source), Load);

    /// <summary>
    /// Remote paths are computed without checking that they exist. A local path is returned only
    /// when its file name matches the expected definition filename, ignoring case, and is otherwise
    /// null. Any other source throws.
    /// </summary>
    public string GetPathToCachedAssetRendererDefinition(Guid assetId, AssetSourceType source)
    {
        switch (source)
        {
            case AssetSourceType.Remote:
                return Path.Combine(CacheDirectory, assetId.ToString(),
                        AssetPackageSerializer.GetAssetDefinitionFilename(assetId));
            case AssetSourceType.Local:
                if (_localAssetFileProvider.Value.TryGetFilePath(assetId, out string path) &&
                        string.Equals(Path.GetFileName(path), AssetPackageSerializer.GetAssetDefinitionFilename(assetId),
                                StringComparison.InvariantCultureIgnoreCase))
                {
                    return path;
                }

                return null;
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Returns null when the definition file does not exist, otherwise the deserialized asset after
    /// customization linking. The result becomes the cached value.
    /// </summary>
    private Asset Load((Guid Id, AssetSourceType Source) key)
    {
        string definitionPath = GetPathToCachedAssetRendererDefinition(key.Id, key.Source);
        if (!_fileSystemProvider.Exists(definitionPath))
        {
            return null;
        }

        using Stream file = _fileSystemProvider.OpenRead(definitionPath);
        Asset asset = AssetFormatSerializer.Deserialize(file);
        return AssetCustomizationLinker.CreateLinkCustomizations(asset);
    }

    /// <summary>
    /// For example, asset A and variant V give CacheDirectory/A/V.gltf.
    /// </summary>
    private static string GetPathToCachedAssetGltfModel(Guid assetId, Guid variantId) =>
            Path.Combine(CacheDirectory, assetId.ToString(), $"{variantId}{".gltf"}");
}
