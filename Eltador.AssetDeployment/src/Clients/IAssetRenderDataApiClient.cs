using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.WebServices;

namespace Eltador.AssetDeployment.Clients;

public interface IAssetRenderDataApiClient : IReadOnlyApiClient<AssetRenderDataResponse, FilterMetadataRequest>
{
}
