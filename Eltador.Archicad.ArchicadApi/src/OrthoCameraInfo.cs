/*
 * Orthographic view data: a projection matrix and its inverse, a short-valued drawing rectangle,
 * and zoom scale and offset.
 */
namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct OrthoCameraInfo
{
    public MatrixParams OrthoProjection;
    public MatrixParams OrthoInverseProjection;
    public ShortRect DrawRect;

    public ZoomData ZoomData;
}
