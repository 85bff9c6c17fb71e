/*
 * Contract for an asset operation that targets one renderer instance with a double-precision
 * transformation matrix.
 */
using Eltador.Assets.Modification;
using Eltador.Renderer;
using GlmSharp;

namespace Eltador.RendererAssetLibrary
{
    public interface ISpatialOperation : IAssetOperation
    {
        RendererInstanceId RendererInstanceId { get; }
        dmat4 Transformation { get; }
    }
}
