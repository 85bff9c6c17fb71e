/*
 * CRUD client for access groups, rooted at the access-groups path.
 */
using Eltador.AssetDeployment.Dtos.AccessGroups;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public class AccessGroupApiClient: 
  CrudApiClient<AccessGroupResponse, EnsureAccessGroupRequest, FilterAccessGroupRequest>,
  IAccessGroupApiClient
{
  public AccessGroupApiClient(Eltador.Authentication.IHttpProviders httpProviders, IWebServiceEndpoint endpoint): base(httpProviders, endpoint, "v1/access-groups/")
  {
    // Applies the shared serializer settings, so Version values convert here as in the other
    // clients.
    UseOptions(AssetDeploymentWebServiceOptions.ApiClientOptions);
  }
}
