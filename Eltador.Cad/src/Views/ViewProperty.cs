/*
 * Properties of a view that can be locked or set.
 */
namespace Eltador.Cad.Views;

public enum ViewProperty
{
    Name,
    CameraProjection,
    CameraOrientation,
    SunPosition
}
