/*
 * Uploads tag names to the admin API through the authorized HTTP provider and returns the
 * identifier and name pairs that the service replies with. UploadTagAsync sends a one-element
 * batch through UploadTagsAsync and takes the identifier from the first pair.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Eltador.Authentication;

namespace Eltador.AssetDeployment.Clients.Legacy;

public class AssetTagUpdaterClient : IAssetTagUpdaterClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProviders _httpProviders;
    public AssetTagUpdaterClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
    {
        _httpProviders = httpProviders;
        _endpoint      = endpoint;
    }

    private Uri AdminBaseUri => new(_endpoint.Uri, "api/admin/");

    public async Task<Guid> UploadTagAsync(string tagName)
    {
        var result = await UploadTagsAsync(new []{tagName}).ConfigureAwait(false);
        // If the service returns an empty list, indexing here throws.
        return result[0].Item1;
    }

    public Task<List<Tuple<Guid, string>>> UploadTagsAsync(IEnumerable<string> tagNames)
    {
        var requestUri = new Uri(AdminBaseUri, "upload-tags");
        // Sends a PUT with the names as a JSON body and returns the task without awaiting it.
        return _httpProviders.Authorized.PutJsonAsync<List<Tuple<Guid, string>>>(requestUri, tagNames);
    }
}
