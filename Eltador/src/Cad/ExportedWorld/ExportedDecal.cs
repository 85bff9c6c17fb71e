/*
 * Pairs a decal's material id with its placement on a face.
 */
namespace Eltador.Cad.ExportedWorld;

public sealed class ExportedDecal
{
    public required ExportId Material { get; init; }

    public required DecalPosition Position { get; init; }
}
