/*
 * Query result for local assets that also exposes the asset responses as a read-only list.
 */
using Eltador.AssetDeployment.Dtos.Assets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltador.AssetsModernApi;

// Bundles query result data
public sealed class LocalAssetQueryResult : AssetQueryResult
{
    public IReadOnlyList<AssetResponse> AssetMetadata { get; }

    public LocalAssetQueryResult(ICollection<AssetResponse> assetResponses,
            IReadOnlyDictionary<Guid, int> categoryHits, IReadOnlyDictionary<Guid, int> tagHits) : base(assetResponses,
            categoryHits, tagHits)
    {
        // ToArray takes a snapshot, so later changes to the passed collection are not reflected.
        AssetMetadata = assetResponses.ToArray();
    }
}
