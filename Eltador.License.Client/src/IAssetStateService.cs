/*
 * Declares reading and saving asset state records as whole collections; neither call takes a
 * cancellation token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Eltador.AssetManagement;

namespace LicenseClient
{
	public interface IAssetStateService
	{
		Task<ICollection<AssetStateDto>> GetAssetStates();

		Task SaveAssetStates(ICollection<AssetStateDto> states);
	}
}
