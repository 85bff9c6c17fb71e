/*
 * Translates the host API's material write outcome into the CAD layer's enum: Added and Replaced
 * map by name, and every other value throws.
 */
namespace Eltador.Archicad.ArchicadApi.Materials;

/// <summary>
/// Called on the value itself, for example on a WriteMaterialResult's Result as
/// writeResult.Result.ToCadMaterialImportResult().
/// </summary>
public static class MaterialImportResultExtension
{
    /// <summary>
    /// A failed write has no CAD counterpart and throws.
    /// </summary>
    public static Cad.Materials.MaterialImportResult ToCadMaterialImportResult(this MaterialImportResult result) => result switch
    {
        MaterialImportResult.Added => Cad.Materials.MaterialImportResult.Added,
        MaterialImportResult.Replaced => Cad.Materials.MaterialImportResult.Replaced,
        _ => throw new ArgumentOutOfRangeException(nameof(result), result, "The material was not written.")
    };
}
