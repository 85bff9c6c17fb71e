/*
 * A perspective camera described by position, view and up directions, and the horizontal field of
 * view.
 */
namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct PerspectiveCameraInfo
{
    public VertexParams Position;
    public VectorParams ViewDirection;
    public VectorParams UpDirection;

    public double HorizontalFieldOfView;
}
