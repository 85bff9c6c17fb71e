/*
 * Reason codes for a model change, with 0 meaning Unknown. The values are explicit, so reordering
 * members changes none of them.
 */
namespace Eltador.Archicad.ArchicadApi;

public enum ModelChangedReason
{
    Unknown = 0,
    ModelChanged = 1,
    ElemDeleted = 2,
    ConvertStateChanged = 3,
    ColorShadesChanged = 4,
    ModelCompressed = 5, // compressing, uncompressing, (un)bundling
    MaterialChanged = 6,
}
