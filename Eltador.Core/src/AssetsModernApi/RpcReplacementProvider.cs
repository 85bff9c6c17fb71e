using Eltador.Renderer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AssetSourceType = Eltador.Cad.Assets.AssetSourceType;

namespace Eltador.AssetsModernApi
{
    /// <summary>
    /// Replacement assets are remote assets: they are downloaded into the renderer data cache of
    /// <see cref="IAssetRendererDataProvider"/>, one folder per asset.
    /// </summary>
    public class RpcReplacementProvider : IRpcReplacementProvider
    {
        private readonly IAssetRendererDataProvider _assetRendererDataProvider;

        public RpcReplacementProvider(IAssetRendererDataProvider assetRendererDataProvider)
        {
            _assetRendererDataProvider = assetRendererDataProvider;
        }

        /// <summary>
        /// An asset without a replacement is one the service did not deliver, or whose download failed.
        /// </summary>
        public async Task<(Guid[] withReplacement, Guid[] withoutReplacement)> DownloadRpcReplacementsToCacheAsync(
            IEnumerable<Guid> assets, CancellationToken cancellationToken = default)
        {
            Guid[] requested = assets.Distinct().ToArray();
            var result = await _assetRendererDataProvider.DownloadAssetsToCacheAsync(requested, cancellationToken).ConfigureAwait(false);
            return (requested.Where(result.AssetLookup.ContainsKey).ToArray(),
                requested.Where(id => !result.AssetLookup.ContainsKey(id)).ToArray());
        }

        public string GetPathToCachedAssetModel(Guid asset)
        {
            return _assetRendererDataProvider.GetPathToCachedAssetRendererData(new AssetModelKey(asset, AssetSourceType.Remote, null));
        }
    }
}
