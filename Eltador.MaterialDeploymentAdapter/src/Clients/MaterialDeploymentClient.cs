/*
 * Turns the material service's descriptors into usable results: metadata with downloaded thumbnail
 * bytes, and package streams fetched from their URLs. Single-item methods download directly.
 * Multi-item methods fetch all descriptors in one request, then pass each through a batch
 * collector that groups up to 100 items and runs one mapping callback per batch. Download failures
 * are logged and become null thumbnails or streams instead of exceptions, so one bad URL does not
 * fail a batch.
 */
using Eltador.MaterialDeployment.Adapter.DTOs;
using Eltador.WebServices.Batch;
using Eltador.WebServices.Extensions;
using System.Globalization;

namespace Eltador.MaterialDeployment.Adapter.Clients;

public class MaterialDeploymentClient : IMaterialDeploymentClient
{
    private readonly ILogger _logger;
    private readonly IMaterialClient _materialClient;
    /// <summary>
    /// Request and response keys are both the material Guid, which lets the collector pair each
    /// descriptor with its mapped result.
    /// </summary>
    private readonly BatchCollector<MaterialMetaDataResponse, MaterialMetaData> _metadataBatchCollector;
    /// <summary>
    /// Keyed by download URL. The response converter unwraps PackageStream, so callers see only the
    /// Stream.
    /// </summary>
    private readonly BatchCollector<MaterialPackageResponse, Stream> _packageBatchCollector;

    public MaterialDeploymentClient(ILogger logger, IMaterialClient materialClient)
    {
        _logger = logger;
        _materialClient = materialClient;

        _metadataBatchCollector =
            BatchCollectors.Create<Guid, MaterialMetaDataResponse, MaterialMetaData, MaterialMetaData>()
                .UseRequestKey(r => r.Guid)
                .UseResponseKey(r => r.Guid)
                .UseExecutionCallback(MapMaterialsAsync)
                .UseBatchSize(100)
                .Build();

        _packageBatchCollector =
            BatchCollectors
                .Create<string, MaterialPackageResponse, PackageStream, Stream>()
                .UseRequestKey(r => r.DownloadUrl)
                .UseResponseKey(r => r.DownloadUrl)
                .UseExecutionCallback(MapPackagesAsync).UseResponseConverter(p => p.Stream)
                .UseBatchSize(100)
                .Build();
    }

    /// <summary>
    /// Filters pass through unchanged; any left null stay null on the request.
    /// </summary>
    public async Task<MaterialQueryMetaData> QueryAsync(CultureInfo isoCode, string text = null, Guid? category = null, string clientVersion = null, ICollection<string> accessCodes = null, CancellationToken cancellationToken = default)
    {
        var request = new QueryRequest
        {
            Language = isoCode,
            Text = text,
            ClientVersion = clientVersion,
            Category = category,
            AccessCodes = accessCodes
        };

        return await _materialClient.QueryMetadataAsync(request, cancellationToken)
            .ConfigureAwait(false);
    }

    public async Task<MaterialMetaData> GetMetaAsync(Guid materialGuid, CultureInfo isoCode, CancellationToken cancellationToken = default)
    {
        var response = await _materialClient.GetMetaAsync(materialGuid, isoCode, cancellationToken)
            .ConfigureAwait(false);

        return await MapMaterialAsync(response)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Only the descriptor lookup receives the cancellation token. Thumbnail downloads in the batch
    /// step run without it.
    /// </summary>
    public async Task<IEnumerable<MaterialMetaData>> GetMetaAsync(IEnumerable<Guid> materialGuids, CultureInfo isoCode, CancellationToken cancellationToken = default)
    {
        var response = await _materialClient.GetMetaAsync(new GetMetaDataRequest
            {
                MaterialGuids = materialGuids.AsCollection(),
                Language = isoCode
            }, cancellationToken)
            .ConfigureAwait(false);

        // Each descriptor is submitted to the collector for batched mapping. Task.WhenAll returns
        // the results in the order of the service's response.
        return await Task.WhenAll(response.Select(_metadataBatchCollector.GetResponseAsync))
            .ConfigureAwait(false);
    }

    public async Task<Stream> GetMaterialPackageAsync(Guid materialGuid, CancellationToken cancellationToken = default)
    {
        var response = await _materialClient.GetMaterialPackageAsync(materialGuid, cancellationToken)
            .ConfigureAwait(false);

        // A failed download yields null, but a failure fetching the descriptor still throws.
        return await DownloadPackageAsync(response.DownloadUrl)
            .ConfigureAwait(false);
    }

    public async Task<IEnumerable<Stream>> GetMaterialPackageAsync(IEnumerable<Guid> materialGuids, CancellationToken cancellationToken = default)
    {
        var response = await _materialClient
            .GetMaterialPackageAsync(materialGuids.AsCollection(), cancellationToken)
            .ConfigureAwait(false);

        // Resolved through the package collector in the same way as metadata, with the response
        // order kept.
        return await Task.WhenAll(response.Select(_packageBatchCollector.GetResponseAsync))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Execution callback for the metadata collector. It maps one batch concurrently, so up to 100
    /// thumbnail downloads can run at once.
    /// </summary>
    private async Task<IEnumerable<MaterialMetaData>> MapMaterialsAsync(IEnumerable<MaterialMetaDataResponse> materials)
    {
        return await Task.WhenAll(materials.Select(MapMaterialAsync))
            .ConfigureAwait(false);
    }

    private async Task<MaterialMetaData> MapMaterialAsync(MaterialMetaDataResponse material)
    {
        var loadedMaterial = new MaterialMetaData
        {
            Guid = material.Guid,
            Name = material.Name,
            Revision = material.Revision,
            Language = material.Language,
            Thumbnail = await DownloadThumbnailAsync(material.ThumbnailDownloadUrl)
                .ConfigureAwait(false)
        };

        return loadedMaterial;
    }

    private async Task<byte[]> DownloadThumbnailAsync(string downloadUrl)
    {
        try
        {
            // new Uri throws on a null or malformed URL, and that is caught here too, giving a
            // null thumbnail.
            return await _materialClient.DownloadFileAsByteArrayAsync(new Uri(downloadUrl))
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.LogException(e, message: $"Unable to download material thumbnail by url {downloadUrl}");
            return null;
        }
    }

    /// <summary>
    /// Execution callback for the package collector. Each result keeps its URL so the collector can
    /// match it back by key.
    /// </summary>
    private async Task<IEnumerable<PackageStream>> MapPackagesAsync(IEnumerable<MaterialPackageResponse> packages)
    {
        return await Task.WhenAll(packages.Select(MapPackageAsync))
            .ConfigureAwait(false);
    }

    private async Task<PackageStream> MapPackageAsync(MaterialPackageResponse package)
    {
        return new PackageStream
        {
            DownloadUrl = package.DownloadUrl,
            Stream = await DownloadPackageAsync(package.DownloadUrl).ConfigureAwait(false)
        };
    }

    private async Task<Stream> DownloadPackageAsync(string downloadUrl)
    {
        try
        {
            return await _materialClient.DownloadFileAsStreamAsync(new Uri(downloadUrl))
                .ConfigureAwait(false);
        }
        catch (Exception e)
        {
            _logger.LogException(e, message: $"Unable to download material package by url {downloadUrl}");
            return null;
        }
    }

    /// <summary>
    /// Pairs a stream with its URL, which is the package collector's response key.
    /// </summary>
    private class PackageStream
    {
        public string DownloadUrl { get; set; }
        public Stream Stream { get; set; }
    }
}
