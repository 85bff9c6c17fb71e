/*
 * Gives access to the materials of CAD documents. It raises events for added, removed, changed and
 * selected materials and for requests to open the editor or library. Its methods list, import,
 * name-check, group and select materials.
 */
using Eltador.Cad.Documents;

namespace Eltador.Cad.Materials;

public interface ICadMaterials
{
    event EventHandler<MaterialAddedEventArgs>? MaterialAdded;

    event EventHandler<MaterialRemovedEventArgs>? MaterialRemoved;

    event EventHandler<MaterialChangedEventArgs>? MaterialChanged;

    event EventHandler<SelectedMaterialChangedEventArgs>? SelectedMaterialChanged;

    event EventHandler<MaterialEditorOpenEventArgs>? OpenMaterialEditorRequested;

    event EventHandler<AsyncEventArgs>? OpenMaterialLibraryRequested;

    /// <summary>
    /// Reports whether the host supports material events; the interface does not tie it to the
    /// events above.
    /// </summary>
    bool AreMaterialEventsSupported { get; }

    TextureTransformationUnit TextureTransformationUnit { get; }

    Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document);

    /// <summary>
    /// Returns the material that now holds the data together with whether the import added it or
    /// replaced an existing one.
    /// </summary>
    Task<(ICadMaterial Material, MaterialImportResult Result)> ImportMaterialAsync(ICadDocument document, string name, Material material);

    /// <summary>
    /// The result is nullable, so callers must handle a missing name.
    /// </summary>
    Task<string?> SanitizeMaterialNameAsync(string materialName);

    Task<MaterialNameValidationResult?> ValidateMaterialNameAsync(ICadDocument document, string materialName);

    Task<ICadMaterial[]?> GetAppearanceGroupAsync(ICadMaterial material);

    Task SelectMaterialAsync(ICadMaterial material);
}

/// <summary>
/// Outcome of ImportMaterialAsync.
/// </summary>
public enum MaterialImportResult
{
    Added,
    Replaced
}
