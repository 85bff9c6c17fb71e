/*
 * Declares reads of the default, default-asset and fallback localization lists. It also declares
 * three update calls that return an UpdateAssetLocalizationResponse: one takes a single request,
 * and two take collections of LocalizationTargetDto.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseClient
{
    public interface ILocalizationService
    {
        Task<ICollection<Eltador.AssetManagement.DefaultAssetLocalizationDto>> GetDefaultAssetLocalizations();
        Task<ICollection<Eltador.AssetManagement.DefaultLocalizationDto>> GetDefaultLocalizations();
        Task<ICollection<Eltador.AssetManagement.DefaultLocalizationDto>> GetFallbackLocalizations();
        Task<Eltador.AssetManagement.UpdateAssetLocalizationResponse> UpdateAssetLocalization(Eltador.AssetManagement.UpdateAssetLocalizationRequest request);
        Task<Eltador.AssetManagement.UpdateAssetLocalizationResponse> UpdateAssetLocalizations(ICollection<Eltador.AssetManagement.LocalizationTargetDto> targets);
        /// <summary>
        /// This has the same parameter and return types as UpdateAssetLocalizations, so callers
        /// must choose between them by name.
        /// </summary>
        Task<Eltador.AssetManagement.UpdateAssetLocalizationResponse> UpdateLocalizationTargets(ICollection<Eltador.AssetManagement.LocalizationTargetDto> targets);

	}
}
