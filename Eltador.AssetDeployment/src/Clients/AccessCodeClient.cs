/*
 * Asks the service whether an access code is valid. Requests are resolved against the access-codes
 * path under the given endpoint.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.AccessGroups;
using Eltador.Network;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public class AccessCodeClient: ErrorHandlingApiClient, IAccessCodeClient
{
  public AccessCodeClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
    : base(httpProvider, endpoint, "v1/access-codes/")
  {
  }

  public async Task<AccessCodeStateResponse?> GetStateAsync(
    string accessCode,
    CancellationToken cancellationToken = default)
  {
    // The code is URL-encoded so characters such as & or a space cannot split or corrupt the query
    // string.
    return await GetAsync<AccessCodeStateResponse>(
      $"state?accessCode={WebUtility.UrlEncode(accessCode)}",
      cancellationToken
    ).ConfigureAwait(false);
  }
}
