using Eltador.AssetDeployment.Dtos.Tags;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public interface ITagApiClient : ICrudApiClient<TagResponse, EnsureTagRequest, FilterTagRequest>
{
}
