/*
 * Immutable record pairing an asset variant's Guid with its renderer instance id and a flag for
 * whether that instance is customized, all fixed at construction.
 */
using System;
using Eltador.Renderer;

namespace Eltador.Gui.RendererAssetLibrary
{
    public sealed class AssetInstanceViewModel
    {
        public AssetInstanceViewModel(Guid variantId, RendererInstanceId rendererInstanceId, bool isCustomized)
        {
            VariantId = variantId;
            RendererInstanceId = rendererInstanceId;
            IsCustomized = isCustomized;
        }

        public Guid VariantId { get; }

        public RendererInstanceId RendererInstanceId { get; }
              
        public bool IsCustomized { get; }
    }
}
