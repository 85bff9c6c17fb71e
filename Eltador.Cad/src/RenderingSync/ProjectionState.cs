/*
 * The camera projection, which ICadViews.CanCreateViewAsync checks per document.
 */
namespace Eltador.Cad.RenderingSync;

public enum ProjectionState
{
    Perspective,
    TwoPoint,
    Orthographic
}
