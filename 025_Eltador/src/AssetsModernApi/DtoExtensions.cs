using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Eltador.AssetDeployment2.Dto.Assets;
using Eltador.AssetDeployment2.Dto.Variants;

namespace Eltador.AssetsModernApi;

public static class DtoExtensions
{
    public static AssetResponse CopyWithVariants(this AssetResponse assetResponse,
            ICollection<VariantResponse> variants)
    {
        // A JSON round trip gives a deep copy, so setting Variants leaves the source response
        // unchanged.
        AssetResponse obj = JObject.FromObject(assetResponse).ToObject<AssetResponse>();
        obj.Variants = variants;
        return obj;
    }
}
