using Eltador.AssetDeployment.Dtos.AccessGroups;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public interface IAccessGroupApiClient : ICrudApiClient<AccessGroupResponse, EnsureAccessGroupRequest, FilterAccessGroupRequest>
{
}
