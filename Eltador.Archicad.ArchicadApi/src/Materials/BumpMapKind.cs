/*
 * Bump map kinds. Unspecified aliases Undefined at 0, followed by Bump 1, Normal 2 and
 * Displacement 3.
 */
namespace Eltador.Archicad.ArchicadApi.Materials;

public enum BumpMapKind
{
    Undefined,
    Unspecified = Undefined,
    Bump,
    Normal,
    Displacement,
}
