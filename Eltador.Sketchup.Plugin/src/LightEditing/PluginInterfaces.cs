/*
 * Sets up the plugin's Unity container and declares the editor-facing contracts it serves.
 * PluginContainerExtension maps interfaces to implementations in RegisterTypes, mostly as
 * per-container singletons so services share one instance. Link then resolves a few types so they
 * are built up front, and ConfigureDefaults changes resolved configuration objects in place. The
 * remaining interfaces describe the light, sound and proxy editors, which expose editing state as
 * notifying properties and end edits with Commit or Cancel, and a watcher that raises an event
 * when SketchUp definitions change.
 */
namespace LightEditing {
    using Eltador.Sketchup.Plugin.Export;
    using GlmSharp;
    using Microsoft.Practices.Unity;
    using System.Collections.Generic;
    
    public enum MaterialSource { MATERIAL_IN_MODEL, MATERIAL_IN_LIBRARY, DEFAULT_MATERIAL }
    
    public delegate void DefinitionsChangedHandler(IEnumerable<ShaderReference> changedDefinitionSources);
    public interface IDefinitionWatcher {
        bool Validate(EntityKey definition);
        void Apply(EntityKey definition);
        void Refresh(EntityKey definition);
        void Reset(EntityKey definition);
        
        /// <summary>
        /// Publish SketchUp definitions that changed.
        /// </summary>
        event DefinitionsChangedHandler DefinitionsChanged;
    }
    
    public class PluginContainerExtension : ContainerExtensionBase {
        /// <summary>
        /// Kept from construction and registered as an instance, so every resolve of HostContext
        /// returns this same object.
        /// </summary>
        private readonly HostContext hostContext;
        public PluginContainerExtension(HostContext hostContext) {
            this.hostContext = hostContext;
        }
        public override void RegisterTypes(IUnityContainer container) {
            // Base registrations run first; in Unity a later registration of the same type and
            // name replaces an earlier one, so the mappings below take precedence.
            base.RegisterTypes(container);
            // Logger2 is transient, but each new instance gets a property injected whose name is
            // read from the string table.
            container.RegisterType<Logger2, LoggerService>(new InjectionProperty(StringTable.GetString2(11165)));
            // ContainerControlledLifetimeManager keeps one instance per container. Registrations
            // without it, such as IMaterialExporter, produce a new instance on every resolve.
            container.RegisterType<IOperationQueue, OperationQueue>(new ContainerControlledLifetimeManager());
            container.RegisterType<ExportTarget, DefaultExportTarget>(new ContainerControlledLifetimeManager());
            container.RegisterType<ToolHost, DefaultToolHost>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMaterialExporter, MaterialExporter>();
            container.RegisterType<UniqueFileNameGenerator>(new ContainerControlledLifetimeManager());
            container.RegisterType<ExportContext, ContentPipeline>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMaterialLibrary, MaterialLibrary>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISceneUpdater, SceneUpdater>(new ContainerControlledLifetimeManager());
            container.RegisterType<IModelService, ModelService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IEditorFactory, ContainerResolver>();
            container.RegisterType<IDocumentObserver, DocumentObserver>(new ContainerControlledLifetimeManager());
            container.RegisterType<IRenderPresenter, LocationSyncHandler>();
            // StartupService is a singleton, and after building it the container calls the method
            // whose name comes from the string table.
            container.RegisterType<IStartupService, StartupService>(new ContainerControlledLifetimeManager(), new InjectionMethod(StringTable.GetString2(11176)));
            container.RegisterType<ISessionState, SessionState>(new ContainerControlledLifetimeManager());
            container.RegisterType<VersionReaderBase, PluginVersionReader>();
            // This is a named registration, so the mapping applies only when IExportMetadata is
            // requested with that string-table name.
            container.RegisterType<IExportMetadata, ExportMetadataProvider>(StringTable.GetString2(11185));
            container.RegisterInstance<HostContext>(this.hostContext);
            container.RegisterType<ITextureExportSettings, TextureExportPaths>();
            container.RegisterType<IVideoPathRepository, VideoPathStore>(new ContainerControlledLifetimeManager());
            container.RegisterType<IMeshVisitor, SceneWindowLauncher>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILightEditor, LightEditor>(new ContainerControlledLifetimeManager());
            container.RegisterType<LightSource>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISoundEditor, SoundEditor>(new ContainerControlledLifetimeManager());
            container.RegisterType<SoundSourceService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDefinitionWatcher, SourceFileMonitor>(new ContainerControlledLifetimeManager());
            container.RegisterType<DefinitionSynchronizer>(new ContainerControlledLifetimeManager());
            container.RegisterType<IEditableProxy, EditableProxy>(new ContainerControlledLifetimeManager());
            container.RegisterType<ProxyFileEditor>(new ContainerControlledLifetimeManager());
            container.RegisterType<IPerspectiveSettings, CameraOverrides>(new ContainerControlledLifetimeManager());
            container.RegisterType<IViewSettings, ViewSettings>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISectionPlaneModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISceneObject, SceneObject>(new ContainerControlledLifetimeManager());
            // Transient: each resolve of IIdentifierResolver builds a fresh
            // DirectMaterialKeyMapper.
            container.RegisterType<IIdentifierResolver, DirectMaterialKeyMapper>();
            container.RegisterType<IProgressTracker, ProgressTracker>(new ContainerControlledLifetimeManager());
            // One preset ExportSettings object is handed to every consumer, with SortByName and
            // GroupByProject off and SunPerScene on.
            container.RegisterInstance<ExportSettings>(new ExportSettings(){SortByName = false, GroupByProject = false, SunPerScene = true});
            container.RegisterType<ISceneListProvider, SceneListProvider>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAspectSource, AspectRatioTracker>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISceneNodeVisitor, MaterialEditorLauncher>(new ContainerControlledLifetimeManager());
            container.RegisterType<MaterialEditorViewModel>(new ContainerControlledLifetimeManager());
            // A single TextureExportCache answers every request for IMaterialNameResolver.
            container.RegisterType<IMaterialNameResolver, TextureExportCache>(new ContainerControlledLifetimeManager());
            // Registered as a singleton, so the AssetImporter that Link resolves is the same
            // instance other services receive.
            container.RegisterType<AssetImporter>(new ContainerControlledLifetimeManager());
            container.RegisterType<NameFormatterBase, DefinitionNameProvider>();
        }
        public override void Link(IUnityContainer container) {
            // Each Resolve makes the container construct the type and its dependencies now, at
            // link time, rather than on first use. For singleton registrations such as
            // AssetImporter, the container keeps that instance.
            base.Link(container);
            SectionPlaneSync commandsRepo = container.Resolve<SectionPlaneSync>();
            RubyWrapper rubyWrapper = container.Resolve<RubyWrapper>();
            container.Resolve<LiveUpdateEnabler>();
            StopRefreshHandler stopRefreshHandler = container.Resolve<StopRefreshHandler>();
            AssetImporter undoRedoManager = container.Resolve<AssetImporter>();
        }
        public override void ConfigureDefaults(IUnityContainer container) {
            // Branding and CustomPluginConfig are edited in place, so these changes reach later
            // consumers only if the container returns the same instances to them.
            base.ConfigureDefaults(container);
            Branding branding = container.Resolve<Branding>();
            branding.IsRevit = false;
            CustomPluginConfig customPluginConfigReader = container.Resolve<CustomPluginConfig>();
            // RevitUsername is set from a fixed string-table entry.
            customPluginConfigReader.RevitUsername = StringTable.GetString2(8944);
            PluginLog log = container.Resolve<PluginLog>();
        }
    }
    
    /// <summary>
    /// Holds the data and settings of one light and enumerates interaction tools for lights and
    /// their children. Initialize ties it to a Canvas.
    /// </summary>
    public interface ILightSource {
        string LightName { get; }
        
        SketchupLight LightData { get; set; }
        
        LightModelBase LightSettings { get; }
        
        IEnumerable<InteractionTool> EnumerateLights();
        
        IEnumerable<InteractionTool> EnumerateChildren();
        
        BoundsBuilder CreateSnapshot();
        
        void Initialize(Canvas canvas);
    }
    
    /// <summary>
    /// The edited sound and its state flags are notifying properties. Each Set method changes one
    /// sound parameter, and Commit or Cancel ends the edit.
    /// </summary>
    public interface ISoundEditor : System.ComponentModel.INotifyPropertyChanged {
        ComponentInstance EditedSound { get; set; }
        
        bool IsToolActive { get; set; }
        
        bool HasUnsavedChanges { get; set; }
        
        bool ChangeInProgress { get; set; }
        
        SketchupSound SoundData { get; }

        void Commit();
        
        void SetVolume(double volume);
        
        void SetDistanceAtFullVolume(double value);
        
        void SetDistanceAtZeroVolume(double value);
        
        void SetFilePath(string path);
        
        /// <summary>
        /// Takes a GlmSharp 4x4 matrix, the same type ILightEditor uses for its transform.
        /// </summary>
        void SetTransform(mat4 transformation);
        
        void Cancel();
    }
    
    /// <summary>
    /// Unlike the sound editor, the light and its transform are set together through UpdateLight,
    /// and Transformation has no setter.
    /// </summary>
    public interface ILightEditor : System.ComponentModel.INotifyPropertyChanged {
        ComponentInstance EditedLight { get; set; }
        
        bool IsToolActive { get; set; }
        
        bool HasUnsavedChanges { get; set; }
        
        bool ChangeInProgress { get; set; }
        
        SketchupLight LightData { get; set; }
        
        GlmSharp.mat4 Transformation { get; }

        void UpdateLight(SketchupLight light, GlmSharp.mat4 transformation);
        void Commit();
        void Cancel();
    }
    
    public interface ISceneObject {
        void Clear();
        void Attach(SketchupModel model);
        /// <summary>
        /// Returns a 4x4 matrix for the given definition key.
        /// </summary>
        GlmSharp.mat4 ComputeTransform(EntityKey definition);
    }
    
    /// <summary>
    /// ProxyFile has no setter in this contract; SetProxyFile is the way to change it, and Commit
    /// completes the edit.
    /// </summary>
    public interface IEditableProxy : System.ComponentModel.INotifyPropertyChanged {
        ComponentInstance EditedProxy { get; set; }
        
        string ProxyFile { get; }
        void Commit();
        
        void SetProxyFile(string path);
    }
}
