/*
 * Sets up the Unity container for the asset editing tools in two steps that must run in order.
 * RegisterTypes maps interfaces and concrete types to implementations and lifetimes. Initialize
 * runs afterwards: it resolves several objects so that their construction happens at startup,
 * adjusts settings and wires static helpers. Native renderer access comes from
 * CreateNativeEltadorWrapper, which loads Eltador.dll from the renderer binaries directory given
 * by the registered IApplicationDirectories. Some services are filled with classes that do nothing
 * or throw NotSupportedException, such as the renderer progress windows.
 */
namespace Eltador.ContentTooling.Common.Bootstrapping
{
    using Eltador.Bootstrapping;
    using Eltador.ContentTooling.Common.FileSystem;
    using Eltador.Endpoints;
    using Eltador.ContentTooling.Common.Gui;
    using Eltador.ContentTooling.Common.Gui.Materials;
    using Eltador.Execution;
    using Eltador.Materials.Listing;
    using Eltador.RendererApi;
    using System;
    using Eltador.FileSystem;
    using Eltador.Gui;
    using Eltador.Gui.Bootstrapping;
    using Eltador.Gui.Materials;
    using Eltador.Gui.Materials.Textures;
    using Eltador.Gui.Materials.Textures.TextureSourceProvider;
    using Eltador.Gui.Progress;
    using Eltador.IO;
    using Eltador.License;
    using Eltador.Renderer;
    using Unity;
    using Unity.Lifetime;
    using Unity.Resolution;
    using Eltador.DynamicMarshal;
    using System.IO;
    using Eltador.EltadorSettings.Localization;
    using InteropServices = System.Runtime.InteropServices;
    using Eltador.Account.Authentication;
    using Eltador.ContentTooling.Common.Authentication;
    using System.Threading.Tasks;
    using Eltador.EltadorSettings;
    using Eltador.Gui.ClickTracking;
    using Eltador.Gui.WindowManagement;
    using Unity.Injection;
    using Eltador.Materials.ExchangeableExport;
    using Eltador.Assets;
    using Eltador.Materials.Textures;
    using Eltador.AssetEditing.AssetConversion;
    using Eltador.Materials.ExchangeableImport;
    using Eltador.Standalone.ErrorHandler;
    using IEltadorAssetConverter = Eltador.AssetEditing.AssetConversion.IEltadorAssetConverter;

    /// <summary>
    /// For bootstrapping non-gui parts of the asset editing application
    /// </summary>
    public static class Bootstrapper
    {
        /// <summary>
        /// This will register the typemappings in the Unity container.
        /// </summary>
        /// <param name="container">The container to register the types at</param>
        public static void RegisterTypes(IUnityContainer container)
        {
            // Registered with no lifetime manager, so Unity builds a new ApplicationDirectories on
            // each resolve; CreateNativeEltadorWrapper reads PathToRendererBinaries from it.
            container.RegisterType<IApplicationDirectories, ApplicationDirectories>();
            // RegisterInstance hands out the existing CompanyDirectoryProvider.Instance object on
            // every resolve instead of constructing one.
            container.RegisterInstance<ICompanyDirectoryProvider>(CompanyDirectoryProvider.Instance);
            container.RegisterInterfaceAndTypeSingleton<IFileRecycler,FileRecycler>();
            // Two interfaces share the simple name IEltadorAssetConverter: the alias at the top
            // binds the short name to the AssetEditing one, and the next line names the
            // Eltador.Assets one in full and maps it to an adapter.
            container.RegisterType<IEltadorAssetConverter, EltadorAssetConverter>();
            container.RegisterType<Eltador.Assets.IEltadorAssetConverter, EltadorAssetConverterAdapter>();

            // RegisterSingleton on a concrete type makes the container create it once and return
            // that same instance to every consumer.
            container.RegisterSingleton<ContentToolingAssetLoader>();
            container.RegisterSingleton<DebugViewportController>();
            container.RegisterSingleton<DebugViewportConfiguration>();

            // PerResolveLifetimeManager shares one handler among all objects built within a single
            // Resolve call, while each separate Resolve gets a fresh one.
            container.RegisterType<IMaterialEntrySelectionHandler, AssetMaterialEntrySelectionHandler>(new PerResolveLifetimeManager());

            container.RegisterInterfaceAndTypeSingleton<IMaterialEntryProvider, AssetMaterialEntryProvider>();
            // Mapping the base view model to AssetMaterialEditorViewModel means any request for
            // MaterialEditorViewModel yields the asset-specific subclass.
            container.RegisterType<MaterialEditorViewModel, AssetMaterialEditorViewModel>();
            container.RegisterType<IExchangeableMaterialExporter, ExchangeableMaterialExporter>();

            container.RegisterInterfaceAndTypeSingleton<ITextureSlotCollector, TextureSlotCollector>();
            container.RegisterInterfaceAndTypeSingleton<IFallbackImageProvider, FallbackImageProvider>();
            container.RegisterType<IImageLoader, ImageLoader>();
            container.RegisterType<IAlphaMaskExtractor, AlphaMaskExtractor>();
            container.RegisterType<ITextureSlotInteractionService, TextureSlotInteractionService>();
            container.RegisterType<ITextureSlotFileValidator, TextureSlotFileValidator>();
            container.RegisterType<IFilenameValidationInteractionService, FilenameValidationInteractionService>();
            // A single instance configured with TransformationStyle.Ui is returned for every
            // request of the style provider.
            container.RegisterInstance<ITextureTransformationStyleProvider>(new TextureTransformationStyleProvider(TransformationStyle.Ui));
            container.RegisterType<IBumpMapTypeDetector, BumpMapTypeDetector>();
            container.RegisterType<IVideoTextureHandler, VideoTextureHandler>();

            container.RegisterInterfaceAndTypeSingleton<IProcessProvider, ProcessProvider>();


            // WebServiceEndpointsWrapper, registered below, receives this provider through its
            // constructor and uses it to read and write its endpoint file.
            container.RegisterInterfaceAndTypeSingleton<IFileSystemProvider, NativeFileSystemProvider>();
            container.RegisterInterfaceAndTypeSingleton<IDeletionQueue, DeletionQueue>();
            container.RegisterInterfaceAndTypeSingleton<IZipArchiveExtractor, ZipArchiveExtractor>();
            // DummySettingsDataProvider and DummyMaterialImporter throw NotSupportedException from
            // their methods, so calling those methods through these interfaces raises that
            // exception; only the settings provider's CurrentSettingsData and event accessors
            // return normally.
            container.RegisterInterfaceAndTypeSingleton<ISettingsDataProvider, DummySettingsDataProvider>();
            container.RegisterInterfaceAndTypeSingleton<IMaterialImporter, DummyMaterialImporter>();

            container.RegisterInterfaceAndTypeSingleton<IInteractionProvider, InteractionProvider>();
            container.RegisterInterfaceAndTypeSingleton<IInteractionService, NativeDialogService>();
            container.RegisterInterfaceAndTypeSingleton<IModalDialogManager, WindowService>();
            container.RegisterInterfaceAndTypeSingleton<IWindowService, WindowService>();

            // InjectionConstructor("en-US") makes Unity pick the FixedCultureLanguagesProvider
            // constructor that takes one string and pass it "en-US".
            container.RegisterInterfaceAndTypeSingleton<ILanguagesProvider, FixedCultureLanguagesProvider>(new InjectionConstructor("en-US"));

            container.RegisterType<IRendererLogger, RendererLogger>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorInstance, EltadorInstance>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorLicense, DummyLicense>();
            container.RegisterInterfaceAndTypeSingleton<ILicenseLogic, LicenseLogic>();
            // The factory runs on the first resolve and ContainerControlledLifetimeManager keeps
            // its result, so the native wrapper is created once and shared by later resolves.
            container.RegisterFactory<IEltadorApiNative>(CreateNativeEltadorWrapper, new ContainerControlledLifetimeManager());

            container.RegisterFactory<IDynamicLoadedLibrary>(BootstrapperBase.CreateDynamicLoader, null);
            container.RegisterInterfaceAndTypeSingleton<IProjectSettings, XmlProjectSettings>();
            container.RegisterInterfaceAndTypeSingleton<IRendererProgressWindowFactory, AssetEditorClientRendererProgressWindowFactory>();
            // Code asking for IWebServiceEndpoints gets the wrapper that saves the endpoint chosen
            // at login to toolsEndpoint.json under local application data and reads it back as
            // LastUsedEndpoint, falling back to EndpointType.Default when the file is missing or
            // cannot be parsed.
            container.RegisterInterfaceAndTypeSingleton<IWebServiceEndpoints, WebServiceEndpointsWrapper>();



        }

        /// <summary>
        /// Progress and blocking requests from the renderer are accepted and ignored: every method
        /// returns without doing anything, and nothing in this class raises CadUnblocked.
        /// </summary>
        private class AssetEditorClientRendererProgressWindowFactory : IRendererProgressWindowFactory
        {
            public event EventHandler CadUnblocked;
            public void BlockCad(IProgressInfo progressInfo)
            {
            }

            public Task BlockCadAsync(IProgressInfo progressInfo)
            {
                // Task.FromResult(0) gives an already completed task, so a caller awaiting
                // BlockCadAsync continues at once.
                return Task.FromResult(0);
            }

            public void ShowProgress(IProgressInfo progressInfo)
            {
            }
        }

        /// <summary>
        /// Actions to get done for the Eltador interop object
        /// </summary>
        /// <param name="container">Complete container</param>
        private static IEltadorApiNative CreateNativeEltadorWrapper(IUnityContainer container)
        {
            // The DependencyOverride hands the string "Eltador" to whichever constructor
            // parameter of DynamicMarshalBuilder takes a string.
            var dynamicMarshalBuilder = container.Resolve<DynamicMarshalBuilder>(new Unity.Resolution.DependencyOverride(typeof(string), "Eltador"));
            // Path.Combine joins the renderer binaries directory and the file name, inserting a
            // separator when the directory path lacks one.
            var rendererDirectoryPath = container.Resolve<IApplicationDirectories>().PathToRendererBinaries;
            return dynamicMarshalBuilder.Create<IEltadorApiNative>(Path.Combine(rendererDirectoryPath, "Eltador.dll"), null);

        }

        /// <summary>
        /// Called when the user interface for this client should be initialized, after <see cref="RegisterTypes"/>.
        /// </summary>
        /// <param name="container">The container to  take actions on</param>
        public static void Initialize(IUnityContainer container)
        {
            // These resolves keep no reference; they exist so each object is constructed now, at
            // startup, and whatever its construction does takes effect before the rest of
            // Initialize runs.
            container.Resolve<RendererResourcesUpdater>();
            container.Resolve<LinkEltadorInstanceToDynamicLoadedLibrary>();
            container.Resolve<EnableRendererConsole>();
            container.Resolve<ILicenseLogic>();
            container.Resolve<IDynamicLoadedLibrary>(); // this is a delay load creator, just to make it use the delay load from this moment onwards
            // Add Setting override
            var xmlProjectSettings = container.Resolve<XmlProjectSettings>();
            // IsDeveloper is set on the resolved XmlProjectSettings right after it is built,
            // before DependencyInjector.Initialize runs below.
            xmlProjectSettings.IsDeveloper = true;

            // The logger is created under the name of WindowActionReporter via nameof, so its
            // category follows a rename of that class; the static SetupDependencies method then
            // receives it together with the resolved ProcessMainWindowRecord.
            var loggerFactory = container.Resolve<ILoggerFactory>();
            var logger = loggerFactory.CreateLogger(nameof(WindowActionReporter));
            WindowActionReporter.SetupDependencies(container.Resolve<ProcessMainWindowRecord>(), logger);


            // Called last so the container it receives already holds every registration and the
            // objects resolved above.
            DependencyInjector.Initialize(container);
        }
    }
}
