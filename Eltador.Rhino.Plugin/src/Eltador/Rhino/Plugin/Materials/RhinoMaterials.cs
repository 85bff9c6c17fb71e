/*
 * Exposes the render materials of Rhino documents to the renderer side and turns Rhino's render
 * content events into material events. Each material handed out is a fresh RhinoMaterial wrapper
 * from Wrap, sharing this class's parser and dispatcher, so two wrappers of one material are
 * different objects. Queries and imports touch the document only inside the dispatcher. The editor
 * and library requests only raise events for their subscribers to handle.
 */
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
    /// The render materials of Rhino documents, with Rhino's added, changed and deleted events of the top-level
    /// render materials, and the requests to open the material editor and library.
    /// </summary>
    public class RhinoMaterials : ICadMaterials
    {
        private readonly ICadDispatcher _dispatcher;
        private readonly RhinoMaterialParser _parser;
        private readonly RhinoDocuments _documents;

        public RhinoMaterials(ICadDispatcher dispatcher, RhinoMaterialParser parser, RhinoDocuments documents)
        {
            _dispatcher = dispatcher;
            _parser = parser;
            _documents = documents;
            // The render content events are static, so this instance hears additions, changes and
            // deletions in every open document. Raise drops anything that is not a top-level
            // material with a document.
            RenderContent.ContentAdded += (_, e) => Raise(MaterialAdded, e.Content, m => new MaterialAddedEventArgs { Material = m });
            RenderContent.ContentChanged += (_, e) => Raise(MaterialChanged, e.Content, m => new MaterialChangedEventArgs { Material = m });
            RenderContent.ContentDeleted += (_, e) => Raise(MaterialRemoved, e.Content, m => new MaterialRemovedEventArgs { Material = m });
        }

        public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
        public event EventHandler<MaterialRemovedEventArgs> MaterialRemoved;
        public event EventHandler<MaterialChangedEventArgs> MaterialChanged;
        public event EventHandler<SelectedMaterialChangedEventArgs> SelectedMaterialChanged;
        public event EventHandler<MaterialEditorOpenEventArgs> OpenMaterialEditorRequested;
        public event EventHandler<AsyncEventArgs> OpenMaterialLibraryRequested;

        public bool AreMaterialEventsSupported => true;

        public TextureTransformationUnit TextureTransformationUnit => TextureTransformationUnit.Meter;

        /// <summary>
        /// Opens the editor on the render material of <paramref name="rhinoObject"/>, or empty for none.
        /// </summary>
        public async Task RequestOpenMaterialEditorAsync(global::Rhino.DocObjects.RhinoObject rhinoObject = null)
        {
            // GetMaterial(true) asks for the object's front material. With no object, or no render
            // material, the editor opens with no selection.
            var renderMaterial = rhinoObject?.GetMaterial(true)?.RenderMaterial;
            await OpenMaterialEditorRequested.InvokeAsync(this, new MaterialEditorOpenEventArgs
            {
                SelectedMaterial = renderMaterial == null ? null : Wrap(_documents.Get(rhinoObject.Document), renderMaterial),
            });
        }

        public async Task RequestOpenMaterialLibraryAsync()
        {
            await OpenMaterialLibraryRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        public Task<ICadMaterial[]> GetAllMaterialsAsync(ICadDocument document) => _dispatcher.InvokeAsync(() =>
        {
            // The cast assumes every document passed here is a RhinoDocument. Access is verified
            // before its material table is read.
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
                // The first material whose name matches, ignoring case, is reused. So importing
                // "BRICK" over an existing "Brick" reports Replaced and overwrites it instead of
                // adding a second material.
                var existing = doc.RenderMaterials.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
                var renderMaterial = existing ?? new RenderMaterial { Name = name };
                if (existing == null)
                {
                    doc.RenderMaterials.Add(renderMaterial);
                }

                return (Wrap(document, renderMaterial), existing == null ? MaterialImportResult.Added : MaterialImportResult.Replaced);
            });
            // The write happens after the dispatcher call returns because WriteAsync dispatches on
            // its own. Until it completes, a newly added material sits in the table with only its
            // name set.
            await cadMaterial.WriteAsync(material);
            return (cadMaterial, result);
        }

        /// <summary>
        /// Only trims the name: null stays null, and no other characters are changed.
        /// </summary>
        public Task<string> SanitizeMaterialNameAsync(string materialName) => Task.FromResult(materialName?.Trim());

        /// <summary>
        /// A name is valid unless it is null, empty or whitespace. The duplicate count uses the
        /// same case-insensitive match as import, so "glass" with "Glass" and "GLASS" present gives
        /// 2.
        /// </summary>
        public Task<MaterialNameValidationResult> ValidateMaterialNameAsync(ICadDocument document, string materialName) => _dispatcher.InvokeAsync(() =>
            new MaterialNameValidationResult
            {
                IsNameValid = !string.IsNullOrWhiteSpace(materialName),
                NumberOfNameDuplicates = ((RhinoDocument)document).Document.RenderMaterials
                    .Count(m => string.Equals(m.Name, materialName, StringComparison.OrdinalIgnoreCase)),
            });

        /// <summary>
        /// Each material forms its own group of one.
        /// </summary>
        public Task<ICadMaterial[]> GetAppearanceGroupAsync(ICadMaterial material) => Task.FromResult(new[] { material });

        public Task SelectMaterialAsync(ICadMaterial material) => Task.CompletedTask;

        private RhinoMaterial Wrap(ICadDocument document, RenderMaterial material) => new(document, material, _parser, _dispatcher);

        private void Raise<TEventArgs>(EventHandler<TEventArgs> handler, RenderContent content, Func<ICadMaterial, TEventArgs> createArgs)
            where TEventArgs : AsyncEventArgs
        {
            // Child contents of a material tree, contents not yet in a document, and non-material
            // contents such as textures are all skipped.
            if (content is RenderMaterial { TopLevel: true, Document: not null } material)
            {
                // The returned task is discarded, so Rhino's event returns without waiting for the
                // subscribers.
                _ = handler.InvokeAsync(this, createArgs(Wrap(_documents.Get(material.Document), material)));
            }
        }
    }
}
