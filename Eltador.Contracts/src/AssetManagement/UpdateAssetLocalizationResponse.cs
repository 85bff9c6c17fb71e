/*
 * Reports whether a localization update succeeded, plus a list of message strings.
 */
using System.Collections.Generic;

namespace Eltador.AssetManagement {
    public class UpdateAssetLocalizationResponse
    {
        public bool Success { get; set; }

        public List<string> Messages { get; set; }
    }
}
