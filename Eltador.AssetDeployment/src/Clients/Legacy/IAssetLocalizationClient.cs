/*
 * Contract that reads the default localization entries for assets, tags and categories. It also
 * writes localization targets back for each of them, and every write returns an update response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;

namespace Eltador.AssetDeployment.Clients.Legacy;

public interface IAssetLocalizationClient
{
    Task<ICollection<DefaultAssetLocalizationDto>> GetAssetsAsync();

    Task<ICollection<DefaultLocalizationDto>> GetTagsAsync();

    Task<ICollection<DefaultLocalizationDto>> GetCategoriesAsync();


    Task<UpdateAssetLocalizationResponse> SetAssetsAsync(UpdateAssetLocalizationRequest assets);

    Task<UpdateAssetLocalizationResponse> SetTagsAsync(ICollection<LocalizationTargetDto> tags);

    Task<UpdateAssetLocalizationResponse> SetCategoriesAsync(ICollection<LocalizationTargetDto> categories);
}
