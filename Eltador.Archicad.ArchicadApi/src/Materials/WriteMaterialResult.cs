namespace Eltador.Archicad.ArchicadApi.Materials;

/// <summary>
/// Outcome of writing a material into the project's library, with the library index and Guid the host gave it.
/// </summary>
public class WriteMaterialResult
{
    public MaterialImportResult Result { get; set; }

    public LibraryMaterialIndex Index { get; set; }

    public Guid Guid { get; set; }
}
