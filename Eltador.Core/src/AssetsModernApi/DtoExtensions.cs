/*
 * Copies an asset response with a replaced variant collection, leaving the original unchanged.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Eltador.AssetDeployment.Dtos.Assets;
using Eltador.AssetDeployment.Dtos.Variants;

namespace Eltador.AssetsModernApi;

public static class DtoExtensions
{
    public static AssetResponse CopyWithVariants(this AssetResponse assetResponse,
            ICollection<VariantResponse> variants)
    {
        // Copied by a Newtonsoft.Json round trip; the variants collection is assigned by
        // reference.
        AssetResponse copy = JObject.FromObject(assetResponse).ToObject<AssetResponse>();
        copy.Variants = variants;
        return copy;
    }
}
