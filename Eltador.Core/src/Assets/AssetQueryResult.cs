using System.Collections.Generic;

namespace Eltador.Assets
{
    /// <summary>
    /// The answer of an <see cref="IAssetDefinitionQueryProvider"/>; the asset library reads its
    /// results from <see cref="AssetsModernApi.AssetQueryResult"/> instead.
    /// </summary>
    public class AssetQueryResult
    {
        public IReadOnlyList<AssetRevisionTuple> ResultItems { get; init; }

        public int TotalHits { get; init; }

        public IReadOnlyList<QueryHitGroup> CategoryHits { get; init; }

        public IReadOnlyList<QueryHitGroup> TagHits { get; init; }
    }
}
