/*
 * Declares the contracts for material export and for opening editor windows, whose implementations
 * are chosen by the registrations in PluginContainerExtension. An exporter turns a model's
 * materials into a dictionary keyed by MaterialKey. Resolvers map element ids, materials and
 * components to keys or names. Two visitor interfaces each accept one view model.
 */
namespace LightEditing {
    using Eltador.Sketchup.Plugin.Export;
    
    public interface IMaterialExporter {
        /// <summary>
        /// The progress callback receives pairs of ints as export advances, and the result is keyed
        /// by MaterialKey.
        /// </summary>
        System.Collections.Generic.Dictionary<MaterialKey, MaterialExportResult> ExportMaterials(SketchupModel model, System.Action<System.Tuple<int, int>> progress);
        
        System.Collections.Generic.Dictionary<MaterialKey, MaterialExportResult> ExportMaterialsAsync(SketchupModel model, System.Action<System.Tuple<int, int>> progress, System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Unlike the export methods, this one takes materials already keyed, together with the
        /// resolver it uses for identifiers.
        /// </summary>
        System.Collections.Generic.Dictionary<MaterialKey, MaterialExportResult> MergeMaterials(System.Collections.Generic.IReadOnlyDictionary<MaterialKey, IMaterial> materials, IIdentifierResolver resolver, System.Threading.CancellationToken cancellationToken);
        
        MaterialExportResult CreateMaterialEntry(IMaterial material, bool flag);
        
        MaterialExportResult AssignMaterial(IMaterial material, SketchupMaterial sketchupMaterial, bool flag);
        
        SketchupMaterial GetMaterial(IMaterial material);
    }
    
    public interface IEditorFactory {
        IRenderPresenter CreateEditor(SiteData siteData);
    }
    
    public interface IIdentifierResolver {
        /// <summary>
        /// The three overloads let a key be looked up from a nullable element id, a material or a
        /// component.
        /// </summary>
        MaterialKey Lookup(ElementId? id);
        MaterialKey Lookup(IMaterial material);
        MaterialKey Lookup(IComponent component);
    }
    
    public interface IMaterialNameResolver {
        void Initialize();
        string BuildName(IComponent component, MaterialKey key, bool flag);
        bool TryGetName(IComponent component, MaterialKey key, bool flag, out string name);
        string Normalize(string path);
    }
    
    public interface IRunnable {
        void Start();
        void Stop();
    }
    
    public interface ISceneNodeVisitor {
        void Visit(MaterialEditorViewModel viewModel);
    }
    
    public interface IMeshVisitor {
        void Visit(SceneViewModel viewModel);
    }
}
