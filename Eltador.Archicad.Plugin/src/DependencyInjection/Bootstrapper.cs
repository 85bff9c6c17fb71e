/*
 * Registers the plugin's services in a Microsoft dependency injection service collection. This
 * covers the Archicad implementations behind the shared CAD interfaces, the dispatchers and event
 * queue, the project, element and view observers, the parsers and writers, and the factories and
 * commands that are later resolved by concrete type. Core services use
 * RegisterInterfaceAndTypeSingleton, while factories, commands and parsers use AddTransient, so
 * each resolution of those builds a new instance. The factories in this namespace resolve from the
 * container that this method fills.
 */
using Eltador.Archicad.Plugin.Assets;
using Eltador.Archicad.Plugin.Bim;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.EmbeddedData;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Archicad.Plugin.RenderingSync;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using Eltador.Archicad.Plugin.RenderingSync.Lights;
using Eltador.Archicad.Plugin.SiteLocations;
using Eltador.Archicad.Plugin.UserInterface;
using Eltador.Archicad.Plugin.UserInterface.Commands;
using Eltador.Archicad.Plugin.Views;
using Eltador.Archicad.Plugin.Views.ViewManagement;
using Eltador.Archicad.Plugin.Threading;
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.Bim;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.Remote;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Sounds;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Views;
using Eltador.Execution;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Localization;
using Eltador.Materials.Textures;
using Eltador.Settings;
using Eltador.Threading;
using Eltador.WorldExport;
using Microsoft.Extensions.DependencyInjection;

namespace Eltador.Archicad.Plugin.DependencyInjection;

/// <summary>
/// Provides instances of all registered types.
/// </summary>
public class Bootstrapper
{
    /// <summary>
    /// Registers all types that are used inside the Eltador for Archicad plugin.
    /// Since most interfaces are generic to all CADs, most interfaces are registered as their Archicad-specific types so their behavior can be modified when needed.
    /// </summary>
    public void RegisterTypes(IServiceCollection container)
    {
        // These are the core CAD services, each exposed both as the shared interface and as its
        // Archicad class.
        container.RegisterInterfaceAndTypeSingleton<ICad, ArchicadCad>();
        container.RegisterInterfaceAndTypeSingleton<ICadConfiguration, ArchicadConfiguration>();
        container.RegisterInterfaceAndTypeSingleton<ICadLicense, ArchicadLicense>();
        container.RegisterInterfaceAndTypeSingleton<ICadEnvironment, ArchicadEnvironment>();
        container.RegisterInterfaceAndTypeSingleton<ICadAssets, ArchicadAssets>();
        container.RegisterInterfaceAndTypeSingleton<ICadSound, ArchicadSound>();
        container.RegisterInterfaceAndTypeSingleton<ICadUploadManagement, ArchicadUploadManagement>();
        container.RegisterInterfaceAndTypeSingleton<ICadSettings, ArchicadSettings>();
        container.RegisterInterfaceAndTypeSingleton<ICadFeedbackDialog, ArchicadFeedbackDialog>();
        container.RegisterInterfaceAndTypeSingleton<ICadAboutDialog, ArchicadAboutDialog>();

        // ArchicadRenderingSync and ArchicadDocuments are each registered under two interfaces,
        // the shared one and the Archicad-specific one, so code in either layer can resolve them.
        container.RegisterInterfaceAndTypeSingleton<ICadRenderingSync, ArchicadRenderingSync>();
        container.RegisterInterfaceAndTypeSingleton<IArchicadRenderingSync, ArchicadRenderingSync>();
        container.RegisterInterfaceAndTypeSingleton<ICadDocuments, ArchicadDocuments>();
        container.RegisterInterfaceAndTypeSingleton<IArchicadDocuments, ArchicadDocuments>();
        container.RegisterInterfaceAndTypeSingleton<ICadEmbeddedData, ArchicadEmbeddedData>();
        container.RegisterInterfaceAndTypeSingleton<ICadViews, ArchicadViews>();
        container.RegisterInterfaceAndTypeSingleton<ICadStoredRenderings, ArchicadStoredRenderings>();
        container.RegisterInterfaceAndTypeSingleton<ICadMaterials, ArchicadMaterials>();
        container.RegisterInterfaceAndTypeSingleton<ICadSiteLocations, ArchicadSiteLocations>();
        container.RegisterInterfaceAndTypeSingleton<ICadCustomObjects, ArchicadCustomObjects>();

        // RemoteCadServer is transient, so each resolution builds a separate server object, while
        // ICadConsumer is backed by RemoteCadConsumer as a singleton.
        container.RegisterInterfaceAndTypeSingleton<ICadConsumer, RemoteCadConsumer>();
        container.AddTransient<RemoteCadServer>();

        container.RegisterType<IProcessProvider, ProcessProvider>();
        container.RegisterType<IProcessStartInfoProvider, EltadorProcessStartInfoProvider>();

        // ICadDispatcher is what ArchicadBimElement uses to run property collection.
        // ISynchronizedEventQueue is what ArchicadDocuments uses to deliver its closed, opened,
        // changed and renamed events.
        container.RegisterOperatingSystemDispatcher();
        container.RegisterInterfaceAndTypeSingleton<ICadDispatcher, ArchicadDispatcher>();
        container.RegisterType<ICadConnectionRestartDispatcher, CadConnectionRestartDispatcher>();
        container.RegisterInterfaceAndTypeSingleton<ISynchronizedEventQueue, SynchronizedEventQueue>();

        container.RegisterSingleton<ArchicadUiDefinition>();
        container.RegisterSingleton<CurrentRenderingStateProvider>();

        // The observers are registered as singletons. ArchicadDocuments subscribes to the project
        // observer's ProjectEventTriggered in its constructor.
        container.RegisterInterfaceAndTypeSingleton<IArchicadProjectObserver, ArchicadProjectObserver>();
        container.RegisterInterfaceAndTypeSingleton<IArchicadElementObserver, ArchicadElementObserver>();
        container.RegisterInterfaceAndTypeSingleton<IArchicadViewObserver, ArchicadViewObserver>();

        container.RegisterType<IArchicadViewItemManager, ArchicadViewItemManager>();
        container.RegisterType<IViewStatePreserver, ViewStatePreserver>();

        // The world tree and the materials collection are singletons, so every consumer that
        // resolves them works on the same instance.
        container.RegisterInterfaceAndTypeSingleton<IModifiableWorldTree, ModifiableWorldTree>();
        container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, ModifiableMaterialsCollection>();

        container.RegisterType<ISpecialPaths, SpecialPaths>();
        container.RegisterType<IFileSystemProvider, NativeFileSystemProvider>();

        container.RegisterType<IArchicadMaterialCollector, ArchicadMaterialCollector>();
        container.RegisterType<Materials.Textures.IAlphaMaskDetector, Materials.Textures.AlphaMaskDetector>();

        container.RegisterType<IBimElementReader, BimElementReader>();

        container.RegisterType<IArchicadGeometryParser, ArchicadGeometryParser>();

        container.RegisterType<ILanguageSettingProvider, LanguageSettingProvider>();

        // Each factory is transient, keeps the IServiceProvider it was built with, and resolves
        // its product on demand.
        container.AddTransient<ArchicadRenderingSessionFactory>();

        container.AddTransient<ArchicadViewFactory>();
        container.AddTransient<NativeViewEditor>();
        container.AddTransient<ArchicadSunAndLocationParser>();
        container.AddTransient<ArchicadCameraParser>();

        // ArchicadCommandFactory resolves commands by concrete type, and each of the commands
        // below is registered as transient alongside it.
        container.AddTransient<ArchicadCommandFactory>();
        container.AddTransient<StartEltadorCommand>();
        container.AddTransient<EnableOrDisableLiveUpdatesCommand>();
        container.AddTransient<EnableOrDisableCameraSyncCommand>();
        container.AddTransient<OpenAssetLibraryBrowserCommand>();
        container.AddTransient<OpenMaterialLibraryCommand>();        
        container.AddTransient<OpenMaterialEditorDialogCommand>();
        container.AddTransient<OpenUploadsManagerCommand>();
        container.AddTransient<OpenGeneralSettingsCommand>();
        container.AddTransient<OpenFeedbackCommand>();
        container.AddTransient<OpenAboutCommand>();
        container.AddTransient<BuyEltadorCommand>();
        container.AddTransient<OpenUserAreaCommand>();

        container.RegisterSingleton<CurrentRenderingStateProvider>();

        // ArchicadGeometryParser is also registered behind IArchicadGeometryParser above, so it
        // can be resolved both by interface and by concrete type.
        container.AddTransient<ArchicadMaterialParser>();
        container.AddTransient<ArchicadGeometryParser>();
        container.AddTransient<ArchicadLightParser>();
        container.AddTransient<ArchicadLightFileLocator>();
        container.AddTransient<AssetPlacementStrategy>();
        container.AddTransient<ArchicadMaterialWriter>();
        container.AddTransient<FilenameSanitizer>();
        container.AddTransient<AssetModificator>();
        container.AddTransient<ArchicadBimElementFactory>();
        container.AddTransient<TextureFileLoader>();
    }
}
