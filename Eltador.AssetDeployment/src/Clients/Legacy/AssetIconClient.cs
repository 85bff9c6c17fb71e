/*
 * Fetches icon download URLs from the api/icons/ route. It either gets every icon with a GET on
 * the base URI or gets a chosen set by posting their Guids to "filtered".
 */
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Network;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <inheritdoc />
public class AssetIconClient : IAssetIconClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProvider _httpProvider;

    public AssetIconClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
    {
        _endpoint = endpoint;
        _httpProvider = httpProvider;
    }

    private Uri BaseUri => new(_endpoint.Uri, "api/icons/");

    public async Task<ICollection<DownloadUrlResponse>> GetAllIconsAsync(CancellationToken cancellationToken = default)
    {
        return await _httpProvider.GetJsonAsync<ICollection<DownloadUrlResponse>>(BaseUri, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ICollection<DownloadUrlResponse>> GetIconsAsync(ICollection<Guid> iconGuids, CancellationToken cancellationToken = default)
    {
        // With the base URI's trailing slash, this resolves to api/icons/filtered.
        var uri = new Uri(BaseUri, "filtered");
        return await _httpProvider.PostJsonAsync<ICollection<DownloadUrlResponse>>(uri, iconGuids, cancellationToken).ConfigureAwait(false);
    }
}
