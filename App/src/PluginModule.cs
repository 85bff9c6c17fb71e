/*
 * Configures a Unity container for the plugin through four overrides: RegisterTypes maps
 * interfaces to implementations, Instantiate and Link resolve objects whose construction does the
 * wiring, and Load builds the ribbon. Each override first runs the base module's version, so the
 * base registrations and objects exist before this module's own. Most registrations use a
 * container-controlled lifetime, so each one hands out a single shared instance. Several
 * registrations inject a property from the IRevitApplication registration that is keyed by one
 * embedded string. That ties them to the named registration made here.
 */
using System.Text;

using Microsoft.Practices.Unity;

namespace App
{
    public class PluginModule : RevitModuleBase
    {
        public PluginModule()
        {
        }
        public override void RegisterTypes(IUnityContainer container)
        {
            #region Base types registration
            // In Unity, a later registration for the same type and name replaces an earlier one,
            // so a mapping made below overrides one from the base module.
            base.RegisterTypes(container);
            #endregion
            #region Referencing Assembly types registration
            // The object LoggerProvider.LoggerFactory returns at this moment is registered, and
            // every ILogger resolve returns that same object even if the property later yields
            // another.
            container.RegisterInstance<ILogger>(LoggerProvider.LoggerFactory);
            // Singleton; after construction Unity also calls the method named by the embedded
            // string, so that method must exist on ViewFilterCommand.
            container.RegisterType<IDocumentService, ViewFilterCommand>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager(), new InjectionMethod(EmbeddedStrings.GetString(32465)));
            // A named, transient registration whose named property the container fills after
            // construction. The property injections for MaterialOptions, AddInCommandMapper,
            // ReportService and ThemeService look it up by this same key, so each of them receives
            // its own new instance.
            container.RegisterType<IRevitApplication, DispatchedTaskDialogService>(EmbeddedStrings.GetString(32474), new InjectionProperty(EmbeddedStrings.GetString(32511)));
            container.RegisterType<MaterialOptions>(new InjectionProperty(EmbeddedStrings.GetString(32522), new global::Microsoft.Practices.Unity.ResolvedParameter<IRevitApplication>(EmbeddedStrings.GetString(32474))));
            container.RegisterType<IExportService, ExportService>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IRibbonBuilder, RibbonBuilder>();
            // Because this registration is named, a plain Resolve<IAddInLoader>() without the key
            // does not return AddInLoader.
            container.RegisterType<IAddInLoader, AddInLoader>(EmbeddedStrings.GetString(32549));
            container.RegisterType<RibbonLoader>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<SettingsWriter>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IRevitInfo, RevitVersionResolver>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<AddInCommandMapper>(new InjectionProperty(EmbeddedStrings.GetString(32522), new global::Microsoft.Practices.Unity.ResolvedParameter<IRevitApplication>(EmbeddedStrings.GetString(32474))));
            // The first property is filled with whatever the container resolves for its type, and
            // the second with the named IRevitApplication.
            container.RegisterType<ReportService>(new InjectionProperty(EmbeddedStrings.GetString(32600)), new InjectionProperty(EmbeddedStrings.GetString(32522), new global::Microsoft.Practices.Unity.ResolvedParameter<IRevitApplication>(EmbeddedStrings.GetString(32474))));
            container.RegisterType<ThemeService>(new InjectionProperty(EmbeddedStrings.GetString(32522), new global::Microsoft.Practices.Unity.ResolvedParameter<IRevitApplication>(EmbeddedStrings.GetString(32474))));
            container.RegisterType<IProgressReporter, VideoPathStore>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            // SimpleCommandFactory serves only as a fallback, so an ICommandFactory that is
            // already registered, for example by the base module, is kept.
            if (!container.IsRegistered<Eltador.Revit.Plugin.Host.ICommandFactory>())
            {
                container.RegisterType<Eltador.Revit.Plugin.Host.ICommandFactory, Eltador.Revit.Plugin.Host.SimpleCommandFactory>();
            }
            container.RegisterType<IEventBroker, NullViewOverrides>();
            container.RegisterType<FamilyLoader>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<MaterialSource>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<FamilyFolderWatcher>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<INamedItemSource, SearchPathWatcher>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IImageLoader, ISceneNavigator>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            // One preconfigured object is shared by every resolver, so a change to its properties
            // is seen everywhere.
            container.RegisterInstance<ViewSortSettings>(new ViewSortSettings { SortByName = true, GroupByProject = true, SunPerScene = true });
            container.RegisterType<ApplicationHost>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<ActiveViewTracker>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IProjectSelection, ProjectSceneSource>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IColorPalette, ColorPalette>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<LiveSyncController>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IViewTarget>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<EltadorSync>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<ActivityTracker>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IRenderOptions, WindowBoundsResolver>();
            container.RegisterType<IMaterialApplier, SessionLogWriter>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IViewportController, ViewportController>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IDecalSource, DecalSource>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            // These are separate singletons: resolving IDecalSource yields DecalSource, not the
            // DecalProvider, even though IDecalProvider extends IDecalSource.
            container.RegisterType<IDecalProvider, DecalProvider>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<IMaterialRegistry, MeshExporter>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            container.RegisterType<AssetPlacementController>(new global::Microsoft.Practices.Unity.ContainerControlledLifetimeManager());
            // With no lifetime manager, each resolve builds a new ElementDescriber.
            container.RegisterType<ElementDescriberBase, ElementDescriber>();
            #endregion
        }
        public override void Instantiate(IUnityContainer container)
        {
            #region Base types instantiation
            base.Instantiate(container);
            #endregion
            #region Referencing Assembly types instantiation
            // The resolved object is discarded, and the call exists for what constructing and
            // injecting StartupTask does.
            container.Resolve<StartupTask>();
            #endregion
        }
        public override void Link(IUnityContainer container)
        {
            #region Base types instantiation
            base.Link(container);
            #endregion
            #region Referencing Assembly types linkage
            // The resolved binders are discarded as well, so only their construction matters here.
            container.Resolve<PropertyRefreshBinder>();
            container.Resolve<WindowCaptionBinder>();
            #endregion
            // This runs after base.Link and the binders, and because the method is virtual a
            // subclass can replace or skip the Revit linkage.
            LinkWithRevitAssemblies(container);
        }
        public virtual void LinkWithRevitAssemblies(IUnityContainer container)
        {
            #region Revit Assembly types linkage
            container.Resolve<MaterialSelectionWatcher>();
            container.Resolve<StartupVersionLogger>();
            container.Resolve<ActiveViewSynchronizer>();
            container.Resolve<SceneSyncCoordinator>();
            // AssetPlacementController is a container singleton, so this call creates the instance
            // that later resolves share.
            container.Resolve<AssetPlacementController>();
            #endregion
        }
        public override void Load(IUnityContainer container)
        {
            #region Base types loading
            base.Load(container);
            #endregion
            LoadWithRevitAssemblies(container);
        }
        public virtual void LoadWithRevitAssemblies(IUnityContainer container)
        {
            #region Revit Assembly types instance access loading
            // Builds the ribbon on the shared RibbonLoader singleton, and only after base.Load has
            // returned.
            container.Resolve<RibbonLoader>().BuildRibbon();
            #endregion
        }
    }
}
