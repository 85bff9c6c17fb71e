/*
 * A create operation that is also spatial, carrying a renderer instance id and a placeholder
 * transformation.
 */
using Eltador.Assets.Modification;
using Eltador.Renderer;
using Eltador.RendererApi;

namespace Eltador.RendererAssetLibrary
{
    public record PlacedAsset : CreateOperation, ISpatialOperation
    {
        public RendererInstanceId RendererInstanceId { get; init; }
        public PlaceholderTransformation PlaceholderTransformation { get; init; }
    }
}
