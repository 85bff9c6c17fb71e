/*
 * Uploads an asset in three steps: RequestAssetUploadAsync gets a target URI from the assets API,
 * UploadAssetAsync PUTs the payload to that URI, and CompleteAssetUploadAsync reports completion.
 * Both assets API calls use the authorized provider, while the payload PUT goes through the
 * unauthorized provider. The byte-array and stream overloads both wrap the payload as
 * application/zip content and hand it to one private sender.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Authentication;

namespace Eltador.AssetDeployment.Clients.Legacy;

public class AssetUploaderClient : IAssetUploaderClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProviders _httpProviders;

    public AssetUploaderClient(IHttpProviders httpProviders, IWebServiceEndpoint endpoint)
    {
        _endpoint      = endpoint;
        _httpProviders = httpProviders;
    }

    private Uri AssetsBaseUri => new(_endpoint.Uri, "api/assets/");
    public async Task<string> RequestAssetUploadAsync(Guid identifier, string assetName)
    {
        // A null name is sent as an empty value, and escaping keeps characters such as & or spaces
        // from splitting the query.
        var requestUri = new Uri(AssetsBaseUri, $"request-upload?identifier={identifier}&assetName={Uri.EscapeDataString(assetName ?? string.Empty)}");
        var response = await _httpProviders.Authorized.GetJsonAsync<UploadUrlResponse>(requestUri)
                                           .ConfigureAwait(false);
        return response.TargetUri;
    }

    public Task UploadAssetAsync(string targetUri, byte[] payload)
    {
        // The content type is always application/zip, whatever the bytes contain.
        var content = new ByteArrayContent(payload)
        {
            Headers = { ContentType = new MediaTypeHeaderValue("application/zip") }
        };
        return UploadAssetAsync(targetUri, content);
    }
    
    public Task UploadAssetAsync(string targetUri, Stream payload)
    {
        // The caller's stream is read while sending, and disposing the request afterwards also
        // disposes this content and the stream it wraps.
        var content = new StreamContent(payload)
        {
            Headers = { ContentType = new MediaTypeHeaderValue("application/zip") }
        };
        return UploadAssetAsync(targetUri, content);
    }

    private async Task UploadAssetAsync(string targetUri, HttpContent content)
    {
        // The request, its content and the response are all disposed when this method returns.
        using var request = new HttpRequestMessage(HttpMethod.Put, targetUri) { Content = content };
        using var response = await this._httpProviders.Unauthorized.SendAsync(request).ConfigureAwait(false);
        // A non-success status throws HttpRequestException.
        response.EnsureSuccessStatusCode();
    }

    public async Task CompleteAssetUploadAsync(AssetUploadCompletionRequest request)
    {
        var requestUri = new Uri(AssetsBaseUri, "upload-complete");
        // The deserialized response is discarded; only failures surface.
        await _httpProviders.Authorized.PutJsonAsync<HttpResponseMessage>(requestUri, request).ConfigureAwait(false);
    }
}
