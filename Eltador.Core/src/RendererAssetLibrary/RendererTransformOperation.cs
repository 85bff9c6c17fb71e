/*
 * Transform operation tied to one renderer instance; unlike RendererInstanceId, WasPlaceholder
 * stays settable after creation.
 */
using Eltador.Assets.Modification;
using Eltador.Renderer;


namespace Eltador.RendererAssetLibrary
{
    public record RendererTransformOperation : TransformOperation, ISpatialOperation
    {
        public RendererInstanceId RendererInstanceId { get; init; }

        public bool WasPlaceholder { get; set; }
    }
}
