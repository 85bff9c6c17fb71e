/*
 * Result of a material import: Failed is -1, Added 0 and Replaced 1.
 */
namespace Eltador.Archicad.ArchicadApi.Materials;

public enum MaterialImportResult
{
    Failed = -1,
    Added = 0,
    Replaced = 1,
}
