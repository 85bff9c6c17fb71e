/*
 * Builds full asset records by pairing each metadata record from the metadata client with the
 * thumbnail, outline and variant list that are stored apart from it. Every read first asks the
 * metadata client, then downloads the binary parts through DownloadAsync, in parallel batches for
 * ranges, pages and queries, and Map joins the two. Saves run the other way: UploadAsync pushes
 * the binary parts to upload URLs the service hands out, and only after that are the metadata
 * records ensured. Key lookups go straight to the metadata client and download nothing.
 */
using System.IO.Compression;
using System.Text;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.AssetDeployment.Dtos.Variants;
using Eltador.Authentication;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.Localization.Dto;
using Eltador.WebServices;
using Eltador.WebServices.Extensions;
using Newtonsoft.Json;

namespace Eltador.AssetDeployment.Clients;

/// <summary>
/// Combines metadata records from the metadata client with each asset's thumbnail, outline and
/// render data package, which live behind separate URLs, so every read also downloads and every
/// save also uploads. The asset's variants are the ones its package defines.
/// </summary>
public class AssetApiClient : ErrorHandlingAuthorizableApiClient, IAssetApiClient
{
    /// <summary>
    /// Holds the source of every metadata record; this client only adds binary data around its
    /// calls and never builds metadata itself.
    /// </summary>
    private readonly IMetadataApiClient _metadataApiClient;

    public AssetApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint, IMetadataApiClient metadataApiClient)
        : base(httpProviders, endpoint, "v1/assets/")
    {
        _metadataApiClient = metadataApiClient;
        // Applies the deployment's shared client options, the same ones every client in these
        // files applies.
        this.UseOptions(AssetDeploymentWebServiceOptions.ApiClientOptions);
    }
    
    /*
     * IReadOnlyApiClient<AssetResponse, FilterMetadataRequest>
     */

    public async Task<AssetResponse> GetAsync(Guid guid, CancellationToken cancellationToken = default)
    {
        var response = await _metadataApiClient.GetAsync(guid, cancellationToken).ConfigureAwait(false);
        // One asset costs four downloads: thumbnail, outline, the render data record and the
        // package it points to.
        return await MapAsync(response, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ICollection<AssetResponse>> GetRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default)
    {
        var responses = await _metadataApiClient.GetRangeAsync(guids, cancellationToken).ConfigureAwait(false);
        return await MapRangeAsync(responses, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Only Guids are returned, so no binary data is downloaded here.
    /// </summary>
    public Task<ICollection<Guid>> GetKeysAsync(FilterMetadataRequest filter, CancellationToken cancellationToken = default)
        => _metadataApiClient.GetKeysAsync(filter, cancellationToken);

    public Task<PaginationResult<AssetResponse>> PageAsync(PageOptions pageOptions, CancellationToken cancellationToken = default)
        => PageAsync(null, pageOptions, cancellationToken);

    public async Task<PaginationResult<AssetResponse>> PageAsync(FilterMetadataRequest filter, PageOptions pageOptions, CancellationToken cancellationToken = default)
    {
        var response = await _metadataApiClient.PageAsync(filter, pageOptions, cancellationToken).ConfigureAwait(false);

        // Paging values are copied from the metadata page, so TotalCount counts metadata records;
        // only the current page's values are downloaded and mapped.
        var result = new PaginationResult<AssetResponse>
            {
                Page = response.Page,
                PageSize = response.PageSize,
                TotalCount = response.TotalCount,
                Values = await MapRangeAsync(response.Values, cancellationToken).ConfigureAwait(false)
            };
        return result;
    }

    public async Task<ICollection<AssetResponse>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        var responses = await _metadataApiClient.GetAllAsync(cancellationToken).ConfigureAwait(false);
        return await MapRangeAsync(responses, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ICollection<AssetResponse>> FilterAsync(FilterMetadataRequest filter, CancellationToken cancellationToken = default)
    {
        var responses = await _metadataApiClient.FilterAsync(filter, cancellationToken).ConfigureAwait(false);
        return await MapRangeAsync(responses, cancellationToken).ConfigureAwait(false);
    }

    /*
     * IAssetApiClient
     */

    public async Task<QueryAssetResponse> QueryAsync(QueryMetadataRequest filter, CancellationToken cancellationToken = default)
    {
        var response = await _metadataApiClient.QueryAsync(filter, cancellationToken).ConfigureAwait(false);

        // TagHits and CategoryHits pass through unchanged from the metadata query; only the values
        // are enriched with downloaded data.
        var result = new QueryAssetResponse
            {
                TotalCount = response.TotalCount,
                TagHits = response.TagHits,
                CategoryHits = response.CategoryHits,
                Values = await MapRangeAsync(response.Values, cancellationToken).ConfigureAwait(false)
            };
        return result;
    }

    public async Task<AssetResponse> EnsureAsync(EnsureAssetRequest request, CancellationToken cancellationToken = default)
    {
        // The Guid must be fixed before UploadAsync, which uses it to request the upload URLs and
        // to find the definition entry in the package, and the same request is then sent to the
        // metadata client.
        request.EnsureGuid();
        // Uploading first means a failed upload throws before this call ensures any metadata, so
        // no metadata record is written here for binary data that never arrived.
        var rawData = await UploadAsync(request, cancellationToken).ConfigureAwait(false);
        var response = await _metadataApiClient.EnsureAsync(request, cancellationToken).ConfigureAwait(false);
        return Map(response, rawData);
    }

    public async Task<ICollection<AssetResponse>> EnsureRangeAsync(IEnumerable<EnsureAssetRequest> requests, CancellationToken cancellationToken = default)
    {
        // Materialized so the upload batch and the metadata call both see the same requests rather
        // than re-running a lazy sequence.
        requests = requests.AsCollection();
        // Uploads are grouped by Guid with MaxParallelUploads as the parallelism setting; the
        // resulting dictionary lets MapRange join each metadata response back to its uploaded
        // data.
        var rawData = await requests.BatchAsync(r => r.Guid, UploadAsync, AssetDeploymentBatchOptions.MaxParallelUploads, cancellationToken).ConfigureAwait(false);
        var responses = await _metadataApiClient.EnsureRangeAsync(requests, cancellationToken).ConfigureAwait(false);
        // The returned thumbnail, outline and variants are the ones just uploaded, not read back
        // from the service.
        return MapRange(responses, rawData);
    }

    /*
     * Supporting Methods
     */

    private AssetResponse Map(MetadataResponse response, (byte[] Thumbnail, AssetGeometryDto Outline, AssetVariant[] Variants) data) =>
        new()
        {
            Guid = response.Guid,
            Name = response.Name,
            Description = response.Description,
            ContentProviderGuid = response.ContentProviderGuid,
            CategoryGuid = response.CategoryGuid,
            TagGuids = response.TagGuids,
            AccessGroupGuids = response.AccessGroupGuids,
            Revision = response.Revision,
            State = response.State,
            Thumbnail = data.Thumbnail,
            Outline = data.Outline,
            // The variants share the asset's tags and thumbnail and keep the package's order.
            Variants = data.Variants?.Select((variant, index) => new VariantResponse
                {
                    Guid = variant.Id,
                    AssetGuid = response.Guid,
                    Name = LocalizedString.Create(variant.Name),
                    TagGuids = response.TagGuids,
                    Order = index,
                    ThumbnailUrl = response.ThumbnailUrl
                })
                .ToList()
        };

    /// <summary>
    /// A response whose Guid has no entry gets default data, so its Thumbnail, Outline and Variants
    /// come back null instead of throwing.
    /// </summary>
    private ICollection<AssetResponse> MapRange(IEnumerable<MetadataResponse> responses, Dictionary<Guid, (byte[] Thumbnail, AssetGeometryDto Outline, AssetVariant[] Variants)> datas) =>
        responses.Select(
                metadata => Map(metadata, datas.TryGetValue(metadata.Guid, out var data) ? data : default))
            .ToList();

    private async Task<AssetResponse> MapAsync(MetadataResponse response, CancellationToken cancellationToken)
    {
        var data = await DownloadAsync(response, cancellationToken).ConfigureAwait(false);
        return Map(response, data);
    }

    private async Task<ICollection<AssetResponse>> MapRangeAsync(IEnumerable<MetadataResponse> responses, CancellationToken cancellationToken)
    {
        // Materialized because the records are walked twice, once to start downloads and again in
        // MapRange, whose output follows this order.
        responses = responses.AsCollection();
        // Batched with MaxParallelDownloads as the parallelism setting; each asset's own four
        // requests also overlap inside DownloadAsync.
        var datas = await responses.BatchAsync(r => r.Guid, DownloadAsync, AssetDeploymentBatchOptions.MaxParallelDownloads, cancellationToken).ConfigureAwait(false);
        return MapRange(responses, datas);
    }

    /// <summary>
    /// The downloads start before any is awaited, so they run concurrently; the URLs come from the
    /// metadata and the render data address, and are fetched without authorization.
    /// </summary>
    private async Task<(byte[] Thumbnail, AssetGeometryDto Outline, AssetVariant[] Variants)> DownloadAsync(MetadataResponse response, CancellationToken cancellationToken)
    {
        // Thumbnail and outline URLs come straight from the metadata, so these requests start at
        // once and are awaited last.
        var thumbnailTask = Unauthorized.GetAsync<byte[]>(new Uri(response.ThumbnailUrl), cancellationToken);
        var outlineTask = Unauthorized.GetAsync<AssetGeometryDto>(new Uri(response.OutlineUrl), cancellationToken);
        // The package URL is not in the metadata; it is looked up by the asset's Guid in D format
        // (hyphens, no braces), and the package download waits on it.
        var renderData = await Unauthorized.GetAsync<AssetRenderDataResponse>($"render-data/{response.Guid:D}", cancellationToken).ConfigureAwait(false);
        var package = await Unauthorized.GetAsync<byte[]>(new Uri(renderData.RenderDataUrl), cancellationToken).ConfigureAwait(false);
        var thumbnail = await thumbnailTask.ConfigureAwait(false);
        var outline = await outlineTask.ConfigureAwait(false);
        // Thumbnail and outline come back as fetched; only the package is parsed, and just for its
        // variants.
        return (thumbnail, outline, ReadVariants(response.Guid, package));
    }

    /// <summary>
    /// The variants of the asset definition in a render data package (a zip archive named by the
    /// asset's Guid).
    /// </summary>
    private static AssetVariant[] ReadVariants(Guid guid, byte[] renderData)
    {
        // The archive is read straight from the downloaded bytes; disposing the archive also
        // disposes the memory stream.
        using var archive = new ZipArchive(new MemoryStream(renderData), ZipArchiveMode.Read);
        // The entry name is derived from the Guid by AssetPackageSerializer, so a package built
        // for a different Guid will not match.
        using var definition = archive.GetEntry(AssetPackageSerializer.GetAssetDefinitionFilename(guid)).Open();
        return AssetFormatSerializer.Deserialize(definition).Variants;
    }

    private async Task<(byte[] Thumbnail, AssetGeometryDto Outline, AssetVariant[] Variants)> UploadAsync(EnsureAssetRequest request, CancellationToken cancellationToken)
    {
        // Parsing the package before requesting upload URLs makes an unreadable package fail
        // before anything is sent.
        var variants = ReadVariants(request.Guid, request.RenderData);
        // The one authorized call in this method: it returns three upload URLs, and the PUTs to
        // them go out without authorization.
        var ensureResponse = await Authorized.GetAsync<UploadAssetResponse>($"{request.Guid}/upload", cancellationToken).ConfigureAwait(false);

        var glbData = new ByteArrayContent(request.RenderData);
        glbData.Headers.ContentType = new("application/zip");
        // The three PUTs are started together and none is awaited until all are running.
        var glbTask = Unauthorized.PutAsync(glbData, new Uri(ensureResponse.RenderDataUploadUrl), cancellationToken);

        var thumbnailData = new ByteArrayContent(request.Thumbnail);
        thumbnailData.Headers.ContentType = new("image/jpeg");
        var thumbnailTask = Unauthorized.PutAsync(thumbnailData, new Uri(ensureResponse.ThumbnailUploadUrl), cancellationToken);

        // The outline is sent as UTF-8 JSON serialized by Newtonsoft.Json.
        var outlineData = new ByteArrayContent(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request.Outline)));
        outlineData.Headers.ContentType = new("application/json");
        var outlineTask = Unauthorized.PutAsync(outlineData, new Uri(ensureResponse.OutlineUploadUrl), cancellationToken);

        (await glbTask.ConfigureAwait(false)).EnsureSuccessStatusCode();
        (await thumbnailTask.ConfigureAwait(false)).EnsureSuccessStatusCode();
        (await outlineTask.ConfigureAwait(false)).EnsureSuccessStatusCode();
        // Returns the caller's own thumbnail and outline with the parsed variants, so mapping
        // needs no download afterwards.
        return (request.Thumbnail, request.Outline, variants);
    }
}
