/*
 * Lists four light shapes numbered 1 to 4; default 0 matches no member.
 */
namespace Eltador.Cad.ExportedWorld;

public enum LightShape
{
    Point = 1,
    Line, // Cylinder (Segment)
    Rect,
    Circle
}
