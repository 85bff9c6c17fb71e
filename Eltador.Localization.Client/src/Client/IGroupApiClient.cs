using Eltador.Localization.Dto.Groups;
using Eltador.WebServices;

namespace Eltador.Localization.Client;

public interface IGroupApiClient : ICrudApiClient<TermGroupResponse, EnsureTermGroupRequest, FilterTermGroupRequest>
{
}
