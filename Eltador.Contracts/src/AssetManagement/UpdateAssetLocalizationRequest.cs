/*
 * Carries separate sequences of localized entries for an asset's name and for its description.
 * Either sequence may be null.
 */
using System.Collections.Generic;

namespace Eltador.AssetManagement {
    public class UpdateAssetLocalizationRequest
    {
        public IEnumerable<LocalizationTargetDto> NameLocalizations { get; set; }

        public IEnumerable<LocalizationTargetDto> DescriptionLocalizations { get; set; }
    }
}
