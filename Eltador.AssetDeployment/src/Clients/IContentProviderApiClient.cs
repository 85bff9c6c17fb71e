using Eltador.AssetDeployment.Dtos.ContentProviders;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public interface IContentProviderApiClient : ICrudApiClient<ContentProviderResponse, EnsureContentProviderRequest, FilterContentProviderRequest>
{
}
