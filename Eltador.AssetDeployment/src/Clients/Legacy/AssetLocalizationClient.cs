/*
 * Reads and updates the default localizations of assets, tags and categories under
 * api/localization/. The three reads use the Unauthorized provider. The three writes use the
 * Authorized provider and post to update routes. Each method makes one request and none takes a
 * cancellation token.
 */
using System.Security.Principal;
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Authentication;
using Eltador.Network;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <inheritdoc />
public class AssetLocalizationClient : IAssetLocalizationClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProviders _httpProviders;

    public AssetLocalizationClient(IHttpProviders httpProviders,IWebServiceEndpoint endpoint)
    {
        _endpoint = endpoint;
        _httpProviders = httpProviders;
    }

    private Uri LocalizationBaseUri => new(_endpoint.Uri, "api/localization/");

    public async Task<ICollection<DefaultAssetLocalizationDto>> GetAssetsAsync()
    {
        var uri = new Uri(LocalizationBaseUri, "default-asset-localizations");
        // Reads need no credentials, so a caller without a login can still fetch defaults.
        return await _httpProviders.Unauthorized.GetJsonAsync<ICollection<DefaultAssetLocalizationDto>>(uri).ConfigureAwait(false);
    }

    public async Task<ICollection<DefaultLocalizationDto>> GetTagsAsync()
    {
        var uri = new Uri(LocalizationBaseUri, "default-tag-localizations");
        return await _httpProviders.Unauthorized.GetJsonAsync<ICollection<DefaultLocalizationDto>>(uri).ConfigureAwait(false);
    }

    public async Task<ICollection<DefaultLocalizationDto>> GetCategoriesAsync()
    {
        var uri = new Uri(LocalizationBaseUri, "default-category-localizations");
        return await _httpProviders.Unauthorized.GetJsonAsync<ICollection<DefaultLocalizationDto>>(uri).ConfigureAwait(false);
    }

    public async Task<UpdateAssetLocalizationResponse> SetAssetsAsync(UpdateAssetLocalizationRequest assets)
    {
        var uri = new Uri(LocalizationBaseUri, "update-asset-localization");
        // Writes go through the Authorized provider. The request object is posted whole and the
        // server's UpdateAssetLocalizationResponse is returned.
        return await _httpProviders.Authorized.PostJsonAsync<UpdateAssetLocalizationResponse>(uri, assets).ConfigureAwait(false);
    }



    public async Task<UpdateAssetLocalizationResponse> SetTagsAsync(ICollection<LocalizationTargetDto> tags)
    {
        var uri = new Uri(LocalizationBaseUri, "update-tag-localization");
        // Tags and categories post a plain collection of LocalizationTargetDto and share the asset
        // update response type.
        return await _httpProviders.Authorized.PostJsonAsync<UpdateAssetLocalizationResponse>(uri, tags).ConfigureAwait(false);
    }

    public async Task<UpdateAssetLocalizationResponse> SetCategoriesAsync(ICollection<LocalizationTargetDto> categories)
    {
        var uri = new Uri(LocalizationBaseUri, "update-category-localization");
        return await _httpProviders.Authorized.PostJsonAsync<UpdateAssetLocalizationResponse>(uri, categories).ConfigureAwait(false);
    }
}
