using System;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.Materials;
using Eltador.Rhino.Plugin.Documents;
using Eltador.Rhino.Plugin.Rendering;
using Rhino.Render;

namespace Eltador.Rhino.Plugin.Materials
{
    /// <summary>
    /// The render materials of Rhino documents, and the requests to open the material editor and library.
    /// </summary>
    public class RhinoMaterials : ICadMaterials
    {
        private readonly ICadDispatcher _dispatcher;
        private readonly RhinoMaterialParser _parser;

        public RhinoMaterials(ICadDispatcher dispatcher, RhinoMaterialParser parser)
        {
            _dispatcher = dispatcher;
            _parser = parser;
        }

        public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
        public event EventHandler<MaterialRemovedEventArgs> MaterialRemoved;
        public event EventHandler<MaterialChangedEventArgs> MaterialChanged;
        public event EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;
        public event EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;
        public event EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

        public bool AreMaterialEventsSupported => false;

        public TextureTransformationUnit TextureTransformationUnit => TextureTransformationUnit.Meter;

        public async Task RequestOpenMaterialEditorAsync()
        {
            await OpenMaterialEditorRequested.InvokeAsync(this, new MaterialEditorOpenEventArgs());
        }

        public async Task RequestOpenMaterialLibraryAsync()
        {
            await OpenMaterialLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        public Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document) => _dispatcher.InvokeAsync(() =>
        {
            var rhinoDocument = (RhinoDocument)document;
            rhinoDocument.VerifyAccess();
            return rhinoDocument.Document.RenderMaterials.Select(m => (ICadMaterial)Wrap(document, m)).ToArray();
        });

        /// <summary>
        /// A material of the same name (ignoring case) is overwritten; otherwise a new one is added.
        /// </summary>
        public async Task<(ICadMaterial Material, MaterialImportResult Result)> ImportMaterialAsync(ICadDocument document, string name, Material material)
        {
            var (cadMaterial, result) = await _dispatcher.InvokeAsync(() =>
            {
                var doc = ((RhinoDocument)document).Document;
                var existing = doc.RenderMaterials.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
                var renderMaterial = existing ?? new RenderMaterial { Name = name };
                if (existing == null)
                {
                    doc.RenderMaterials.Add(renderMaterial);
                }

                return (Wrap(document, renderMaterial), existing == null ? MaterialImportResult.Added : MaterialImportResult.Replaced);
            });
            await cadMaterial.WriteAsync(material);
            return (cadMaterial, result);
        }

        public Task<string> SanitizeMaterialNameAsync(string materialName) => Task.FromResult(materialName?.Trim());

        public Task<MaterialNameValidationResult> ValidateMaterialNameAsync(ICadDocument document, string materialName) => _dispatcher.InvokeAsync(() =>
            new MaterialNameValidationResult
            {
                IsNameValid = !string.IsNullOrWhiteSpace(materialName),
                NumberOfNameDuplicates = ((RhinoDocument)document).Document.RenderMaterials
                    .Count(m => string.Equals(m.Name, materialName, StringComparison.OrdinalIgnoreCase)),
            });

        public Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material) => Task.FromResult(new[] { material });

        public Task SelectMaterialAsync(ICadMaterial material) => Task.CompletedTask;

        private RhinoMaterial Wrap(ICadDocument document, RenderMaterial material) => new(document, material, _parser, _dispatcher);
    }
}
