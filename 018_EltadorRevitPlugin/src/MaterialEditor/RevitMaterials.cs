/*
 * Answers the ICadMaterials contract for Revit with fixed values and refusals. Only
 * AreMaterialEventsSupported, which is false, and TextureTransformationUnit, which is Meter,
 * return anything. Every method throws instead of reading a document, so calling a lookup, import,
 * naming, selection or editor-request method on this type ends in an exception.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;

namespace Eltador.Revit.Plugin.MaterialEditor
{
    public class RevitMaterials : ICadMaterials
    {
        /// <inheritdoc />
        public bool AreMaterialEventsSupported => false;
        /// <inheritdoc />
        public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
        /// <inheritdoc />
        public event EventHandler<MaterialRemovedEventArgs> MaterialRemoved;
        /// <inheritdoc />
        public event EventHandler<MaterialChangedEventArgs> MaterialChanged;
        /// <inheritdoc />
        public event EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;
        /// <inheritdoc />
        public event EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;

        /// <inheritdoc />
        public TextureTransformationUnit TextureTransformationUnit => TextureTransformationUnit.Meter;

        /// <inheritdoc />
        public Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document)
        {
            // These Task-returning methods are not async, so the exception is thrown at the call
            // itself rather than stored in a faulted Task for an await to surface.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<(ICadMaterial, MaterialImportResult)> ImportMaterialAsync(ICadDocument document, string name, Material material)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<string> SanitizeMaterialNameAsync(string materialName)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<MaterialNameValidationResult> ValidateMaterialNameAsync(ICadDocument document, string materialName)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task SelectMaterialAsync(ICadMaterial material)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public Task RequestOpenMaterialEditorAsync()
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public event EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

        /// <inheritdoc />
        public Task RequestOpenMaterialLibraryAsync()
        {
            // Unlike its neighbours, this throws NotImplementedException rather than
            // NotSupportedException, so a handler that catches only the latter will miss it.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns the concrete RevitMaterial array type instead of ICadMaterial, and throws
        /// NotSupportedException like the other methods.
        /// </summary>
        public RevitMaterial[] GetAllMaterials(ICadDocument document)
        {
            throw new NotSupportedException();
        }
    }
}
