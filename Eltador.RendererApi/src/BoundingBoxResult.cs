/*
 * Pairs a renderer result code with its bounding box; both are set once in the constructor.
 */
namespace Eltador.RendererApi;

public struct BoundingBoxResult
{
    public EltadorResult Result { get; private set; }
    public BoundingBox BoundingBox { get; private set; }

    public BoundingBoxResult(EltadorResult result, BoundingBox boundingBox)
    {
        Result = result;
        BoundingBox = boundingBox;
    }
}
