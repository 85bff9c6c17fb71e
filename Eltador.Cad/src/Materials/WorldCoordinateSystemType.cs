/*
 * Kinds of world coordinate system: none, planar or box.
 */
namespace Eltador.Cad.Materials;

public enum WorldCoordinateSystemType
{
    None,
    Planar,
    Box
}
