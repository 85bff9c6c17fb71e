/*
 * Exported light carrying required IES file bytes, with an optional file name.
 */
namespace Eltador.Cad.ExportedWorld;

public sealed record ExportedIesLight : ExportedLight
{
    public string? IesFile { get; init; }
    public required byte[] IesFileContent { get; init; }
}
