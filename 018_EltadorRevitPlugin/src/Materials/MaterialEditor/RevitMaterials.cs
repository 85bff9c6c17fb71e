/*
 * Implements ICadMaterials for Revit by reporting fixed capabilities: material events are declared
 * unsupported and texture transformations are given in meters. Every query, import, validation and
 * request method throws NotSupportedException.
 */
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.Materials.MaterialEditor;

public class RevitMaterials : ICadMaterials
{
    /// <summary>
    /// Always false, telling callers not to rely on the material events declared below.
    /// </summary>
    public bool AreMaterialEventsSupported => false;

    /// <summary>
    /// Always reports meters as the unit for texture transformations.
    /// </summary>
    public TextureTransformationUnit TextureTransformationUnit => TextureTransformationUnit.Meters;
    public event System.EventHandler<MaterialAddedEventArgs> MaterialAdded;
    public event System.EventHandler<MaterialRemovedEventArgs> MaterialRemoved;
    public event System.EventHandler<MaterialChangedEventArgs> MaterialChanged;
    public event System.EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;
    public event System.EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;

    /// <summary>
    /// Throws NotSupportedException synchronously instead of returning a faulted Task, so a caller
    /// that awaits it gets the exception at the call itself.
    /// </summary>
    public Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document) => throw new System.NotSupportedException();

    public RevitMaterial[] GetAllMaterials(ICadDocument document) => throw new System.NotSupportedException();

    public Task<(ICadMaterial, MaterialImportResult)> ImportMaterialAsync(ICadDocument document, string name, Eltador.Cad.Materials.Material material) => throw new System.NotSupportedException();
    public Task<string> SanitizeMaterialNameAsync(string materialName) => throw new System.NotSupportedException();
    public Task<MaterialNameValidationResult> ValidateMaterialNameAsync(ICadDocument document, string materialName) => throw new System.NotSupportedException();

    public Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material) => throw new System.NotSupportedException();
    public Task SelectMaterialAsync(ICadMaterial material) => throw new System.NotSupportedException();
    public Task RequestOpenMaterialEditorAsync() => throw new System.NotSupportedException();

    /// <summary>
    /// Declared apart from the other events and uses AsyncEventArgs; the matching request method
    /// below throws like the rest.
    /// </summary>
    public event System.EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

    public Task RequestOpenMaterialLibraryAsync()
    {
        throw new System.NotSupportedException();
    }
}
