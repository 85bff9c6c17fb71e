namespace Eltador.AssetDeployment.Clients;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetDeployment.Dtos.Icons;
using Eltador.Authentication;
using Eltador.WebServices.Extensions;
using Eltador.WebServices;
using Eltador.WebServices.Filters;

/// <summary>
/// Represents the client for interacting with the icon API.
/// </summary>
public class IconApiClient : ErrorHandlingAuthorizableApiClient, IIconApiClient,
    ICrudApiClient<IconResponse, EnsureIconRequest, FilterRequest>,
    ICrudApiClient<IconResponse, EnsureIconRequest, EnsureIconRequest, EnsureIconRequest, FilterRequest>,
    IReadOnlyApiClient<IconResponse, FilterRequest>
{
    /// <summary>
    /// Initializes a new <see cref="IconApiClient"/>.
    /// </summary>
    /// <param name="httpProviders">
    /// The <see cref="IHttpProviders"/> that decide how service layer requests are handled at a lower level.
    /// </param>
    /// <param name="endpoint">
    /// The endpoint of the service.
    /// </param>
    public IconApiClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
            : base(httpProviders, endpoint, "v1/icons/")
    {
        // Applies the shared options for this service to every request made through the base
        // client, so it has to run before any call is made.
        UseOptions(AssetDeploymentWebServiceOptions.ApiClientOptions); 
    }

    /// <summary>
    /// Gets an icon file for the app by its identity.
    /// </summary>
    /// <param name="guid">
    /// The identity of the icon.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current opertion.
    /// </param>
    /// <returns>
    /// An icon for the given app.
    /// </returns>
    public virtual async Task<IconResponse> GetAsync(Guid guid, CancellationToken cancellationToken = default)
    {
        // Only the metadata comes back from this call; the image is fetched afterwards from the
        // link it carries.
        var metadata = await Authorized.GetAsync<LightweightIconResponse>(
            $"{guid:D}",
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Yields a record with null image bytes when the metadata has no link.
        return await MapAsync(metadata, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Downloads all of the icon metadata for the given app identities.
    /// </summary>
    /// <param name="guids">
    /// A collection of app identities.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// A collection of app identities and their associated icons.
    /// </returns>
    public virtual async Task<ICollection<IconResponse>> GetRangeAsync(IEnumerable<Guid> guids, CancellationToken cancellationToken = default)
    {
        // The identities go in the request body of a POST rather than the query string, so a long
        // list does not hit URL length limits.
        var metadatas = await Authorized.PostAsync<ICollection<LightweightIconResponse>>(
            guids,
            "filtered/range",
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Downloads run in batches of 100, so 250 records mean three batches of concurrent image
        // requests after the single metadata call.
        return await MapRangeAsync(metadatas, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Filters a set of icons.
    /// </summary>
    /// <param name="filter">
    /// The filter to apply to the set.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The set of app identities associated with the icons.
    /// </returns>
    public virtual async Task<ICollection<Guid>> GetKeysAsync(FilterRequest filter, CancellationToken cancellationToken = default) => await Authorized.PostAsync<ICollection<Guid>>(
            filter,
            "filtered/keys",
            cancellationToken: cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Gets all of the icons in the current set of icons.
    /// </summary>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The set of all icons.
    /// </returns>
    public virtual async Task<ICollection<IconResponse>> GetAllAsync(CancellationToken cancellationToken = default) => (await PageAsync(default, PageOptions.LoadAll, cancellationToken).ConfigureAwait(false)).Values;

    /// <summary>
    /// Filters a set of icons.
    /// </summary>
    /// <param name="filter">
    /// The filter to apply to the set.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The set of icons from applying the filter.
    /// </returns>
    public virtual async Task<ICollection<IconResponse>> FilterAsync(FilterRequest filter, CancellationToken cancellationToken = default) => (await PageAsync(filter, PageOptions.LoadAll, cancellationToken).ConfigureAwait(false)).Values;

    /// <summary>
    /// Gets a page of icons.
    /// </summary>
    /// <param name="pageOptions">
    /// The options for the page.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The set of icons from reading the given page.
    /// </returns>
    public async Task<PaginationResult<IconResponse>> PageAsync(
        PageOptions pageOptions,
        CancellationToken cancellationToken = default) =>
            await PageAsync(default, pageOptions, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Filters and gets a page of icons.
    /// </summary>
    /// <param name="filter">
    /// The filter to apply to the set.
    /// </param>
    /// <param name="pageOptions">
    /// The options for the page.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The set of icons from reading the given page.
    /// </returns>
    public virtual async Task<PaginationResult<IconResponse>> PageAsync(
        FilterRequest filter,
        PageOptions pageOptions,
        CancellationToken cancellationToken = default)
    {
        // Paging uses the unauthorized client, unlike the single and range reads; the filter may
        // be null, which the parameterless overloads pass to mean no filtering.
        var metadatas = await Unauthorized.GetPagedAsync<FilterRequest, LightweightIconResponse>(
            filter,
            pageOptions,
            "paged",
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Page, size and total come straight from the metadata page, while the values are rebuilt
        // with their images, so the count of values matches the page even when some images are
        // missing.
        return new PaginationResult<IconResponse>
        {
            Page = metadatas.Page,
            PageSize = metadatas.PageSize,
            TotalCount = metadatas.TotalCount,
            Values = await MapRangeAsync(metadatas.Values, cancellationToken).ConfigureAwait(false),
        };
    }

    /// <summary>
    /// Creates a new icon for an app.
    /// </summary>
    /// <param name="request">
    /// The options for creating the new icon.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The created icon.
    /// </returns>
    public virtual async Task<IconResponse> CreateAsync(EnsureIconRequest request, CancellationToken cancellationToken = default)
    {
        // The identity must be fixed before the upload, because the upload link and the metadata
        // route are both keyed by it.
        request.EnsureGuid();

        // The image goes up before the record is written, so a failed upload throws and no record
        // is created for it.
        var icon = await UploadAsync(request, cancellationToken).ConfigureAwait(false);

        // The returned record carries only metadata; the bytes just uploaded are paired with it
        // locally instead of being downloaded again.
        var metadata = await Authorized.PostAsync<LightweightIconResponse>(
            request,
            $"{request.Guid:D}",
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // When the request had no image, the upload yields null and the record has no image bytes.
        return Map(metadata, icon);
    }

    /// <summary>
    /// Creates a new icon for each of the apps associated with the given requests.
    /// </summary>
    /// <param name="requests">
    /// The options for creating the new icons.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The created icons.
    /// </returns>
    public virtual async Task<ICollection<IconResponse>> CreateRangeAsync(IEnumerable<EnsureIconRequest> requests, CancellationToken cancellationToken = default)
    {
        // Materialized once, so the batch uploads and the bulk POST both enumerate the same items
        // without rerunning a lazy sequence.
        requests = requests.AsCollection();

        // Uploads run in batches of 100 and are keyed by identity; requests without an image still
        // get an entry with null bytes.
        var icons = await requests.BatchAsync(r => r.Guid, UploadAsync, AssetDeploymentBatchOptions.MaxParallelUploads, cancellationToken).ConfigureAwait(false);

        // A single bulk POST sends every request after all uploads have finished, so one failed
        // upload stops the whole range before any record is written.
        var metadatas = await Authorized.PostAsync<ICollection<LightweightIconResponse>>(
            requests,
            default(string),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Images are matched to the returned records by identity, not by position, so the service
        // may return records in any order.
        return MapRange(metadatas, icons);
    }

    /// <summary>
    /// Ensures an icon exists for the given app.
    /// </summary>
    /// <param name="request">
    /// The options for ensuring the icon.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The ensured icon.
    /// </returns>
    public virtual async Task<IconResponse> EnsureAsync(EnsureIconRequest request, CancellationToken cancellationToken = default)
    {
        // The identity must be set first, since the upload path and the PUT route both use it.
        request.EnsureGuid();

        // Uploading first means a failed upload leaves the existing record untouched.
        var icon = await UploadAsync(request, cancellationToken).ConfigureAwait(false);

        // PUT creates the record or replaces it, which is what makes this an ensure rather than a
        // create.
        var metadata = await Authorized.PutAsync<LightweightIconResponse>(
            request,
            $"{request.Guid:D}",
            cancellationToken: cancellationToken).ConfigureAwait(false);

        return Map(metadata, icon);
    }

    /// <summary>
    /// Ensures an icon exists for each of the apps for the given requests.
    /// </summary>
    /// <param name="requests">
    /// The options for ensuring the icon.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The ensured icons.
    /// </returns>
    public virtual async Task<ICollection<IconResponse>> EnsureRangeAsync(IEnumerable<EnsureIconRequest> requests, CancellationToken cancellationToken = default)
    {
        // Materialized so the uploads and the bulk PUT see the same requests.
        requests = requests.AsCollection();

        // Batches of 100 concurrent uploads, keyed by identity, each finishing before the metadata
        // write.
        var icons = await requests.BatchAsync(
            r => r.Guid,
            UploadAsync,
            AssetDeploymentBatchOptions.MaxParallelUploads,
            cancellationToken).ConfigureAwait(false);

        // Sent with no route suffix, so the whole collection is ensured in one request to the base
        // path.
        var metadatas = await Authorized.PutAsync<ICollection<LightweightIconResponse>>(
            requests,
            default(string),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Returned records with no matching upload entry get null image bytes.
        return MapRange(metadatas, icons);
    }

    /// <summary>
    /// Patches an existing icon for the given app.
    /// </summary>
    /// <param name="request">
    /// The options for updating the icon.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The updated icon.
    /// </returns>
    public virtual async Task<IconResponse> PatchAsync(EnsureIconRequest request, CancellationToken cancellationToken = default)
    {
        // Fixed first because the upload link and the PATCH route depend on the identity.
        request.EnsureGuid();

        // A request without image bytes skips the upload, so the stored image is not touched by
        // this patch.
        var icon = await UploadAsync(request, cancellationToken).ConfigureAwait(false);

        // The returned metadata is combined with the local bytes, so the result shows null bytes
        // when no image was sent, even if one is stored.
        var metadata = await Authorized.PatchAsync<LightweightIconResponse>(
            request,
            $"{request.Guid:D}",
            cancellationToken: cancellationToken).ConfigureAwait(false);

        return Map(metadata, icon);
    }

    /// <summary>
    /// Patches an existing icon for each of the apps for the given requests.
    /// </summary>
    /// <param name="requests">
    /// The options for updating the icons.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// The updated icons.
    /// </returns>
    public virtual async Task<ICollection<IconResponse>> PatchRangeAsync(IEnumerable<EnsureIconRequest> requests, CancellationToken cancellationToken = default)
    {
        // Materialized so the uploads and the bulk PATCH enumerate the same requests once.
        requests = requests.AsCollection();

        // All uploads finish before the patch is sent; an upload failure stops the patch.
        var icons = await requests.BatchAsync(r => r.Guid, UploadAsync, AssetDeploymentBatchOptions.MaxParallelUploads, cancellationToken).ConfigureAwait(false);

        // One PATCH to the base path carries every request.
        var metadatas = await Authorized.PatchAsync<ICollection<LightweightIconResponse>>(
            requests,
            default(string),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Pairs by identity, leaving null bytes where no image was uploaded.
        return MapRange(metadatas, icons);
    }

    /// <summary>
    /// Deletes an icon.
    /// </summary>
    /// <param name="guid">
    /// The app identity for which to delete the icon.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// A flag for whether the icon was deleted.
    /// </returns>
    public virtual Task<bool> DeleteAsync(
        Guid guid,
        CancellationToken cancellationToken = default) =>
            Authorized.DeleteAsync<bool>(
                default,
                $"{guid:D}",
                cancellationToken: cancellationToken);

    /// <summary>
    /// Deletes a collection of icons.
    /// </summary>
    /// <param name="guids">
    /// A collection of app identities for which to delete icons.
    /// </param>
    /// <param name="cancellationToken">
    /// The token to cancel the current operation.
    /// </param>
    /// <returns>
    /// A count of deleted icons.
    /// </returns>
    public virtual Task<int> DeleteRangeAsync(
        IEnumerable<Guid> guids,
        CancellationToken cancellationToken = default) =>
            Authorized.DeleteAsync<int>(
                guids,
                cancellationToken: cancellationToken);

    /// <summary>
    /// Copies only the identity from the metadata; any other metadata fields are dropped here.
    /// </summary>
    private IconResponse Map(LightweightIconResponse response, byte[] icon) => new()
    {
        Guid = response.Guid,
        Icon = icon,
    };

    /// <summary>
    /// Unmatched identities give null bytes instead of throwing, and duplicate identities in the
    /// metadata all receive the same bytes.
    /// </summary>
    private ICollection<IconResponse> MapRange(IEnumerable<LightweightIconResponse> metadatas, Dictionary<Guid, byte[]> icons) => metadatas
            .Select(metadata => Map(metadata, icons.TryGetValue(metadata.Guid, out var icon) ? icon : default))
            .ToList();

    /// <summary>
    /// Pairs one record with its downloaded image, costing one extra request when a link is
    /// present.
    /// </summary>
    private async Task<IconResponse> MapAsync(LightweightIconResponse metadata, CancellationToken cancellationToken)
    {
        var icon = await DownloadAsync(metadata, cancellationToken).ConfigureAwait(false);

        return Map(metadata, icon);
    }

    /// <summary>
    /// Materialized because the collection is read twice: once for the downloads and once for
    /// mapping.
    /// </summary>
    private async Task<ICollection<IconResponse>> MapRangeAsync(IEnumerable<LightweightIconResponse> metadatas, CancellationToken cancellationToken)
    {
        metadatas = metadatas.AsCollection();

        // Batches of 100 downloads keyed by identity; records without a link yield null without
        // making a request.
        var icons = await metadatas.BatchAsync(
            r => r.Guid,
            DownloadAsync,
            AssetDeploymentBatchOptions.MaxParallelDownloads,
            cancellationToken).ConfigureAwait(false);

        return MapRange(metadatas, icons);
    }

    /// <summary>
    /// The link is a full absolute address from the service, so it is fetched with the unauthorized
    /// client.
    /// </summary>
    private async Task<byte[]> DownloadAsync(LightweightIconResponse response, CancellationToken cancellationToken)
    {
        // An empty or missing link means no image is stored, and nothing is fetched.
        if (!string.IsNullOrEmpty(response.IconUrl))
            return await Unauthorized.GetAsync<byte[]>(
                new Uri(response.IconUrl),
                cancellationToken: cancellationToken).ConfigureAwait(false);

        return default;
    }

    /// <summary>
    /// Returns the bytes it sent so callers can attach them without downloading them again.
    /// </summary>
    private async Task<byte[]> UploadAsync(EnsureIconRequest request, CancellationToken cancellationToken)
    {
        // No image means no upload link is requested and no upload is made.
        if (request.Icon is null)
            return default;

        // Asks the service for an upload link for this identity, which means the identity has to
        // be set before this call.
        var upload = await Authorized.GetAsync<UploadIconResponse>(
            $"{request.Guid}/upload",
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // The image is sent as raw bytes rather than a form or JSON body.
        var mediaType = new MediaTypeHeaderValue("application/octet-stream");

        var content = new ByteArrayContent(request.Icon)
        {
            Headers = { ContentType = mediaType }
        };

        // The upload link is a complete address of its own, so the request goes out without the
        // authorized client.
        var response = await Unauthorized.PutAsync(
            content,
            new Uri(upload.IconUploadUrl),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Throws on a failed upload so the caller never writes metadata for an image that was not
        // stored.
        response.EnsureSuccessStatusCode();

        return request.Icon;
    }
}
