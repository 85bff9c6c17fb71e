/*
 * Resolves the asset variant ID for a renderer instance by its entity type, since geometry models
 * and placeholders are looked up through different world-state calls.
 */
using System;
using Eltador.RendererApi;

namespace Eltador.Renderer
{
    public static class RendererAssetWorldStateExtensions
    {
        public static Guid GetVariantId(this IRendererAssetWorldState rendererAssetWorldState, RendererInstanceId instanceId)
        {
            switch (instanceId.Type)
            {
                case SceneEntityType.GEOMETRY:
                    return rendererAssetWorldState.GetAssetVariantIdForModel(instanceId.ModelId);

                case SceneEntityType.PLACEHOLDER:
                    return rendererAssetWorldState.GetAssetKeyForPlaceholder(instanceId.ModelId).VariantId;

                // Any other entity type throws NotImplementedException.
                default:
                    throw new NotImplementedException();
            }
        }

    }
}
