/*
 * Checks whether an access code is valid. It issues a GET to the state route under the access-code
 * base path and reads an AccessCodeStateResponse, using the shared material-deployment options.
 */
using Eltador.MaterialDeployment.Adapter.DTOs;
using Eltador.Network;
using Eltador.WebServices;
using System.Net;

namespace Eltador.MaterialDeployment.Adapter.Clients;

public class AccessCodeClient : ErrorHandlingApiClient, IAccessCodeClient
{
    public AccessCodeClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
        : base(httpProvider, endpoint, "api/v1/access-codes/")
    {
        UseOptions(MaterialDeploymentWebServiceOptions.ApiClientOptions);
    }

    public async Task<AccessCodeStateResponse> GetStateAsync(string accessCode, CancellationToken cancellationToken = default)
    {
        // The code is URL-encoded so characters such as '&' or '+' cannot break the query string.
        return await GetAsync<AccessCodeStateResponse>(
            $"state?{nameof(accessCode)}={WebUtility.UrlEncode(accessCode)}",
            cancellationToken)
            .ConfigureAwait(false);
    }
}
