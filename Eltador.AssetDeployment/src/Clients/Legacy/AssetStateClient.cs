/*
 * Reads and writes asset states under api/assets/. The list is fetched with an unauthorized GET,
 * and changes are sent with an authorized PUT that returns no value.
 */
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Authentication;
using Eltador.Network;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <inheritdoc />
public class AssetStateClient : IAssetStateClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProviders _httpProviders;

    public AssetStateClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
    {
        _endpoint = endpoint;
        _httpProviders = httpProviders;
    }
    private Uri AssetsBaseUri => new(_endpoint.Uri, "api/assets/");

    public async Task<ICollection<AssetStateDto>> GetAssetStateAsync()
    {
        var uri = new Uri(AssetsBaseUri, "asset-states");
        return await _httpProviders.Unauthorized.GetJsonAsync<ICollection<AssetStateDto>>(uri).ConfigureAwait(false);
    }
    public async Task SetAssetStatesAsync(ICollection<AssetStateDto> assetIdsAndStates)
    {
        var uri = new Uri(AssetsBaseUri, "update-asset-state");
        // This PUT is awaited only for completion, and no response body is read or returned.
        await _httpProviders.Authorized.PutJsonAsync(uri, assetIdsAndStates).ConfigureAwait(false);
    }

}
