/*
 * Gets download URLs and revision numbers for batches of asset identifiers, then streams render
 * data from a download URL. The two batch methods post the identifier list and turn the returned
 * DTO list into a dictionary keyed by identifier. DownloadRenderDataAsync alone passes an explicit
 * per-request timeout.
 */
using System.Collections.Concurrent;
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Network;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <inheritdoc />
public class AssetDownloadClient : IAssetDownloadClient
{
    /// <summary>
    /// A 240-second timeout for render-data downloads only. The other requests use the provider's
    /// own default.
    /// </summary>
    private readonly TimeSpan _timeout = TimeSpan.FromSeconds(240);
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProvider _httpProvider;

    public AssetDownloadClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
    {
        _endpoint = endpoint;
        _httpProvider = httpProvider;
    }

    private Uri AssetsBaseUri => new(_endpoint.Uri, "api/assets/");

    public async Task<Stream> DownloadRenderDataAsync(string url, CancellationToken cancellationToken = default)
    {
        // The URL must be absolute, since new Uri(string) rejects relative strings.
        var request = await _httpProvider.GetAsync(new Uri(url), cancellationToken, _timeout).ConfigureAwait(false);
        return await request.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<Dictionary<Guid, string>> RequestDownloadUrlsAsync(
        ICollection<Guid> identifiers,
        CancellationToken cancellationToken = default)
    {
        var uri = new Uri(AssetsBaseUri, "request-multiple-downloads/v2");
        var downloads = await _httpProvider
            .PostJsonAsync<ICollection<DownloadUrlResponse>>(uri, identifiers, cancellationToken)
            .ConfigureAwait(false);

        // ToDictionary throws ArgumentException if the server returns the same identifier twice.
        return downloads.ToDictionary(x => x.Identifier, x => x.Url);
    }

    public async Task<Dictionary<Guid, int>> GetRevisionsAsync(
        ICollection<Guid> identifiers,
        CancellationToken cancellationToken = default)
    {
        var uri = new Uri(AssetsBaseUri, "get-multiple-revisions/v2");
        var revisions = await _httpProvider
            .PostJsonAsync<ICollection<AssetRevisionDto>>(uri, identifiers, cancellationToken)
            .ConfigureAwait(false);

        // Same keying as above, mapping each identifier to its integer revision.
        return revisions.ToDictionary(x => x.Identifier, x => x.Revision);
    }
}
