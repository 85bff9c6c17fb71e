/*
 * Reads asset metadata from the backend and validates asset identifiers. The id-based
 * GetMetadataAsync makes two requests. The first gets lightweight metadata, and its
 * ThumbnailDownloadUrl gives the second request, whose body becomes the thumbnail bytes. The other
 * methods make one request each and return the provider's task directly.
 */
using System.Globalization;
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Network;

using System.Net.Http;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <inheritdoc />
public class AssetClient : IAssetClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProvider _httpProvider;

    public AssetClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
    {
        _endpoint = endpoint;
        _httpProvider = httpProvider;
    }

    private Uri AssetsBaseUri => new(_endpoint.Uri, "api/assets/");

    private Uri QueryBaseUri => new(_endpoint.Uri, "api/query/");

    public async Task<AssetMetadataResponse> GetMetadataAsync(
        Guid id,
        CultureInfo activeLanguage,
        CancellationToken cancellationToken = default)
    {
        // The language goes into the query string as the CultureInfo's name, for example "de-DE".
        var uri = new Uri(AssetsBaseUri, $"get-metadata-by-id/v2?identifier={id}&language={activeLanguage}");
        var lightweightMetadata = await _httpProvider
            .GetJsonAsync<LightweightAssetMetadataResponse>(uri, cancellationToken)
            .ConfigureAwait(false);

        // In this section, we make two calls to the REST API: 1 to get the metadata and 1 to get the thumbnail image.

        HttpResponseMessage response = await _httpProvider.GetAsync(new Uri(lightweightMetadata.ThumbnailDownloadUrl), cancellationToken).ConfigureAwait(false);

        // Copies every lightweight field unchanged and fills Thumbnail from the second response's
        // body. ThumbnailDownloadUrl must be an absolute URL, because new Uri(string) throws
        // UriFormatException on a relative one.
        var result = new AssetMetadataResponse
        {
            Category = lightweightMetadata.Category,
            ContentProvider = lightweightMetadata.ContentProvider,
            Description = lightweightMetadata.Description,
            Language = lightweightMetadata.Language,
            Name = lightweightMetadata.Name,
            Outline = lightweightMetadata.Outline,
            Revision = lightweightMetadata.Revision,
            Tags = lightweightMetadata.Tags,
            Thumbnail = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false)
        };

        return result;
    }

    public Task<AssetMetadataQueryResponse> GetMetadataAsync(
        AssetMetadataQueryRequest query,
        CultureInfo activeLanguage,
        CancellationToken cancellationToken = default)
    {
        // The query object travels as the POST body, and only the language goes in the URL.
        var uri = new Uri(QueryBaseUri, $"query-meta/v2?language={activeLanguage}");
        return _httpProvider.PostJsonAsync<AssetMetadataQueryResponse>(uri, query, cancellationToken);
    }

    public Task<ICollection<Guid>> ValidateAssetsAsync(
        ICollection<Guid> identifiers,
        CancellationToken cancellationToken = default)
    {
        // Posts the given identifiers and returns the Guid collection the server sends back.
        var uri = new Uri(AssetsBaseUri, "validate-assets/v2");
        return _httpProvider.PostJsonAsync<ICollection<Guid>>(uri, identifiers, cancellationToken);
    }
}
