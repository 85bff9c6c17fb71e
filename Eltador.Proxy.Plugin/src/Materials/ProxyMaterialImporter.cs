/*
 * Imports an exchangeable material into the CAD document the editor shows and reports the result.
 * The material is converted to the exported form, then to the CAD form, and then handed to the
 * host, which reports whether it added a material or replaced one. Name sanitizing and validation
 * are passed through to the host, with validation done against the editor document.
 */
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.FileFormats;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.Localization;
using Eltador.Materials;
using Eltador.Materials.ExchangeableImport;
using Eltador.Materials.Listing;
using System;
using System.Threading.Tasks;

namespace Eltador.Proxy.Plugin.Materials
{
    public class ProxyMaterialImporter : IProxyMaterialImporter, IMaterialImporter
    {
        private readonly ICadMaterials _cadMaterials;
        private readonly ExportedMaterialConverter _exportedMaterialConverter;
        private readonly MaterialEditorDocumentProvider _materialEditorDocumentProvider;

        public event EventHandler<MaterialImportedEventArgs> MaterialImported;

        public ProxyMaterialImporter(
            ICadMaterials cadMaterials, 
            ExportedMaterialConverter exportedMaterialConverter, 
            MaterialEditorDocumentProvider materialEditorDocumentProvider)
        {
            _cadMaterials = cadMaterials;
            _exportedMaterialConverter = exportedMaterialConverter;
            _materialEditorDocumentProvider = materialEditorDocumentProvider;
        }

        public async Task<MaterialEntryId> ImportMaterialAsync(string name, ExchangeableMaterial material) 
        {
            var exportedMaterial = ExchangeableMaterialConverter.ConvertToExportedMaterial(material);
            var converted = _exportedMaterialConverter.Convert(name, exportedMaterial);
            // The import targets whichever document the editor shows at the moment of the call.
            var (cadMaterial, materialChange) = await _cadMaterials.ImportMaterialAsync(_materialEditorDocumentProvider.Document, name, converted);

            var args = new MaterialImportedEventArgs
            {
                Material = cadMaterial,
                ImportResult = materialChange
            };

            // Subscribers, among them the entry provider, are awaited before the id is returned.
            await MaterialImported.InvokeAsync(this, args);

            // The returned id wraps the imported CAD material, built the same way as the ids the
            // entry provider creates.
            return new MaterialEntryId(cadMaterial);
        }
        
        public Task<string> SanitizeNameAsync(string name)
        {
            return _cadMaterials.SanitizeMaterialNameAsync(name);
        }

        public Task<MaterialNameValidationResult> ValidateMaterialNameAsync(string name)
        {
            return _cadMaterials.ValidateMaterialNameAsync(_materialEditorDocumentProvider.Document, name);
        }
    }
}
