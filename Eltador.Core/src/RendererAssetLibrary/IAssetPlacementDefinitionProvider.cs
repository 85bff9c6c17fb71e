/*
 * Fetches an AssetPlacementDefinition for an instance id asynchronously and can be cancelled; a
 * separate event carries definitions that load late.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Eltador.Renderer;

namespace Eltador.RendererAssetLibrary
{
    public interface IAssetPlacementDefinitionProvider
    {
        event EventHandler<AssetPlacementDefinitionEventArgs> AssetDefinitionLateLoaded;

        Task<AssetPlacementDefinition> GetAssetDefinitionAsync(RendererInstanceId instanceId, CancellationToken cancellationToken = default);
    }
}
