/*
 * Asks the admin route whether the caller's asset format version is accepted. It sends the version
 * as a query parameter and returns the response's Successful flag.
 */
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Network;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <inheritdoc />
public class AssetFormatVersionValidatorClient : IAssetFormatVersionValidatorClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProvider _httpProvider;

    public AssetFormatVersionValidatorClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
    {
        _endpoint = endpoint;
        _httpProvider = httpProvider;
    }

    private Uri AdminBaseUri => new(_endpoint.Uri, "api/admin/");

    public async Task<bool> ValidateCurrentFormatVersionAsync(int currentVersion)
    {
        // The int goes into the query string as-is, so version 3 produces clientVersion=3.
        var uri = new Uri(AdminBaseUri, $"validate-asset-format-version?clientVersion={currentVersion}");
        var result = await _httpProvider.GetJsonAsync<AssetFormatVersionValidationResponse>(uri).ConfigureAwait(false);
        return result.Successful;
    }
}
