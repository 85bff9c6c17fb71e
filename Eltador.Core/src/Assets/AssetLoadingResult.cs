using System;
using System.Collections.Generic;

namespace Eltador.Assets
{
    /// <summary>
    /// Outcome of loading asset packages: the ids whose package was found and the ids that failed.
    /// </summary>
    public class AssetLoadingResult
    {
        public IReadOnlyList<Guid> LoadedAssetIds { get; }

        public IReadOnlyList<Guid> FailedAssetIds { get; }

        public AssetLoadingResult(IReadOnlyList<Guid> loadedAssetIds, IReadOnlyList<Guid> failedAssetIds)
        {
            LoadedAssetIds = loadedAssetIds;
            FailedAssetIds = failedAssetIds;
        }
    }
}
