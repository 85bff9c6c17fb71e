/*
 * Uploads category names to the admin route through the authorized HTTP provider and returns the
 * server's id/name pairs. UploadCategoryAsync wraps one name in a one-element array, calls the
 * batch method and keeps only the first pair's Guid.
 */
using Eltador.Authentication;
using Eltador.WebServices.Http;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <inheritdoc />
public class AssetCategoryUpdaterClient : IAssetCategoryUpdaterClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProviders _httpProviders;

    public AssetCategoryUpdaterClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
    {
        _httpProviders = httpProviders;
        _endpoint = endpoint;
    }

    /// <summary>
    /// The trailing slash keeps "admin" in the path, so "upload-categories" resolves to
    /// api/admin/upload-categories instead of replacing that segment.
    /// </summary>
    private Uri AdminBaseUri => new(_endpoint.Uri, "api/admin/");

    /// <inheritdoc />
    public async Task<Guid> UploadCategoryAsync(string categoryName)
    {
        var uploadedCategories = await UploadCategoriesAsync(new[]
        {
            categoryName
        }).ConfigureAwait(false);

        // An empty response list makes this index throw ArgumentOutOfRangeException.
        return uploadedCategories[0].Item1;
    }

    
    /// <inheritdoc />
    public async Task<List<Tuple<Guid, string>>> UploadCategoriesAsync(IEnumerable<string> categoryNames)
    {
        var uri = new Uri(AdminBaseUri, "upload-categories");
        return await _httpProviders.Authorized.PutJsonAsync<List<Tuple<Guid, string>>>(uri, categoryNames).ConfigureAwait(false);
    }
}
