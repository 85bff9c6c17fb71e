/*
 * Contract for reading the states of assets and for setting states for a batch of assets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;

namespace Eltador.AssetDeployment.Clients.Legacy;

public interface IAssetStateClient
{
    Task<ICollection<AssetStateDto>> GetAssetStateAsync();

    Task SetAssetStatesAsync(ICollection<AssetStateDto> assetIdsAndStates);
}
