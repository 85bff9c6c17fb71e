using Eltador.Assets.Modification;
using Eltador.Bim;
using System.Globalization;
using System.IO;
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Views;
using Eltador.DynamicMarshal;
using Eltador.Endpoints;
using Eltador.EltadorSettings.Localization;
using Eltador.EltadorViews;
using Eltador.EltadorSettings;
using Eltador.FileSystem;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.ClickTracking;
using Eltador.Gui.Feedback;
using Eltador.Gui.Progress;
using Eltador.Gui.Renderer;
using Eltador.Gui.RendererAssetLibrary;
using Eltador.Gui.WindowManagement;
using Eltador.Hotkeys;
using Eltador.License;
using Eltador.Network;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.UserAccounts;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using Microsoft.Extensions.Logging;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using Eltador.Account.Authentication;
using Eltador.Feedback;
using Eltador.Feedback.Client;
using Eltador.IO;
using Eltador.UserAccount.Client;

namespace Eltador.Host
{
    public class StandaloneBootstrapper : UiBootstrapper
    {
        private const string EltadorDllName = "Eltador.dll";

        public override void RegisterTypes(IUnityContainer container)
        {
            // The base runs first, so in Unity each registration below replaces any base mapping
            // for the same type and name.
            base.RegisterTypes(container);
            // The container-controlled lifetime builds the native wrapper on first resolve and
            // returns that same instance afterwards.
            container.RegisterFactory<IEltadorApiNative>(CreateNativeEltadorWrapper_Standalone, new ContainerControlledLifetimeManager());
            container.RegisterInstance<IWindowRecord>("MainWindow", new NullWindowRecord());
            container.RegisterType<IAssetModificator, StandaloneAssetModificator>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorView, StandaloneEltadorView>();
            container.RegisterInterfaceAndTypeSingleton<ICadDocuments, StandaloneDocumentsProvider>();
            container.RegisterInterfaceAndTypeSingleton<ICadEmbeddedData, StandaloneEmbeddedData>();
            container.RegisterInterfaceAndTypeSingleton<ICadViews, StandaloneViews>();
            container.RegisterInterfaceAndTypeSingleton<IRendererActiveDocumentObserver, StandaloneRendererActiveDocumentObserver>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorCameraSync, StandaloneEltadorCameraSync>();
            container.RegisterInterfaceAndTypeSingleton<IEmbeddedEltadorViewsProviderFactory, StandaloneEmbeddedEltadorViewsProviderFactory>();
            container.RegisterInterfaceAndTypeSingleton<IEmbeddedSettingsProviderFactory, StandaloneEmbeddedSettingsProviderFactory>();
            container.RegisterInterfaceAndTypeSingleton<IViewListProvider, StandaloneViewListProvider>();
            container.RegisterInterfaceAndTypeSingleton<IHostVersionReader, StandaloneHostVersionReader>();
            container.RegisterInterfaceAndTypeSingleton<IHotKeyHandler, StandaloneHotKeyHandler>();
            container.RegisterInterfaceAndTypeSingleton<IApplicationDirectories, StandaloneApplicationDirectories>();
            container.RegisterInterfaceAndTypeSingleton<ICompanyDirectoryProvider, StandaloneCompanyDirectoryProvider>();
            container.RegisterInterfaceAndTypeSingleton<ILanguagesProvider, StandaloneLanguagesProvider>();
            container.RegisterInterfaceAndTypeSingleton<IAssetContextMenuBehavior, StandaloneAssetContextMenuBehavior>();
            container.RegisterInterfaceAndTypeSingleton<IApplicationState, StandaloneApplicationState>();
            container.RegisterInterfaceAndTypeSingleton<ILiveUpdatesState, StandaloneLiveUpdatesState>();
            container.RegisterInterfaceAndTypeSingleton<IBimModeApplicationState, StandaloneApplicationState>();
            container.RegisterInterfaceAndTypeSingleton<IViewExportManager, StandaloneViewExportManager>();
            container.RegisterInterfaceAndTypeSingleton<IExportedViewProvider, StandaloneExportedViewProvider>();
            container.RegisterInterfaceAndTypeSingleton<IModifiableWorldTree, ModifiableWorldTree>();
            container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, ModifiableMaterialsCollection>();
            container.RegisterInterfaceAndTypeSingleton<IRendererAssetWorldState, RendererAssetWorldState>();
            // Any consumer that resolves IHttpProvider gets sends that throw; the feedback client
            // below is given a concrete HttpProvider instead.
            container.RegisterInterfaceAndTypeSingleton<IHttpProvider, InvalidHttpProvider>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorLicense, StandaloneEltadorLicense>();
            container.RegisterInterfaceAndTypeSingleton<IChaosAuthenticationManager, StandaloneChaosAuthenticationManager>();
            container.RegisterInterfaceAndTypeSingleton<IRendererProgressWindowFactory, StandaloneDummyRendererProgressWindowFactory>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorMaterialCollection, EltadorMaterialCollection>();
            container.RegisterSingleton<BlockingOperationWindowFactory>();
            container.RegisterInterfaceAndTypeSingleton<ICadConfiguration, StandaloneCadConfiguration>();
            container.RegisterInterfaceAndTypeSingleton<ICadEnvironment, StandaloneCadEnvironment>();

            // Resolving here depends on the IApplicationDirectories registration above, so that
            // line must come first; the settings folder is the root, the parent of the binaries
            // folder.
            var applicationDirectories = container.Resolve<IApplicationDirectories>();
            var settingsFolder = applicationDirectories.RootPath;
            // Selects the constructor taking (SettingsSerializer, IFileSystemProvider, ILogger,
            // string). The first three are resolved from the container and the root path fills the
            // string.
            container.RegisterSingleton<SettingsDataProvider>(new InjectionConstructor(typeof(SettingsSerializer), typeof(IFileSystemProvider), typeof(ILogger), settingsFolder));
            container.RegisterInterfaceAndTypeSingleton<ICrashFeedbackHandler, StandaloneDummyCrashFeedbackHandler>();
        }
        
        /// <summary>
        /// Looks for Eltador.dll in the renderer binaries folder. If it is missing there, it
        /// switches to Renderer\Bin64 under the root of a new ApplicationDirectories, but only if
        /// that directory exists; the file inside it is not checked. When neither applies, it keeps
        /// the original folder, and Create is given a path to a file that does not exist.
        /// </summary>
        public static IEltadorApiNative CreateNativeEltadorWrapper_Standalone(IUnityContainer container)
        {
            // The override supplies the string "Eltador" to the builder's string constructor
            // parameter.
            var marshalBuilder = container.Resolve<DynamicMarshalBuilder>(new DependencyOverride<string>("Eltador"));
            
            var binDirectory = container.Resolve<IApplicationDirectories>().PathToRendererBinaries;
            if (!System.IO.File.Exists(Path.Combine(binDirectory, EltadorDllName)))
            {
                var changedBinDirectory = Path.Combine(new ApplicationDirectories().RootPath, "Renderer", "Bin64");
                if (container.Resolve<IFileSystemProvider>().DirectoryExists(changedBinDirectory))
                {
                    binDirectory = changedBinDirectory;
                }
            }

            return marshalBuilder.Create<IEltadorApiNative>(Path.Combine(binDirectory, EltadorDllName));
        }

        public override void Link(IUnityContainer container)
        {
            base.Link(container);
            // The view and the renderer world states it holds exist before the renderer starts, as the plug-ins' Link
            // makes them: the states make their entity groups when it starts.
            container.Resolve<StandaloneEltadorView>();
            // Runs during Link, before the host reads ActiveLanguage to build the renderer's
            // locale command.
            container.Resolve<ILanguagesProvider>().SetActiveLanguage(CultureInfo.CurrentUICulture.Name);
            WindowActionReporter.IsEnabled = false;
        }

        /// <summary>
        /// Empty override: no CAD debug logging is added.
        /// </summary>
        protected override void AddCadDebugLogging(IUnityContainer container)
        {
        }

        public override void Load(IUnityContainer container)
        {
            base.Load(container);
            // Set after the base Load, so it applies to the error handler as the base leaves it.
            container.Resolve<EltadorErrorHandler>().WaitForFeedback = true;
            // Resolved only to have it constructed; the instance is not kept here.
            container.Resolve<RendererResourcesUpdater>();
        }

        protected override void RegisterHostApplicationTypes(IUnityContainer container)
        {
            // Does not call the base; the log file collector is registered under the name
            // "StandaloneLogFileCollector", not as the default mapping.
            container.RegisterType<ILogFileCollector, StandaloneLogFileCollector>(nameof(StandaloneLogFileCollector));
        }
        
        protected override void RegisterWebServiceTypes(IUnityContainer container)
        {
            base.RegisterWebServiceTypes(container);
            container.RegisterInterfaceAndTypeSingleton<IWebServiceEndpoints, WebServicesEndpoints>();
            // Registered with no lifetime manager, so Unity builds a new FeedbackClient on each
            // resolve. The overrides give it the feedback endpoint and a concrete HttpProvider in
            // place of the throwing one.
            container.RegisterFactory<IFeedbackClient>(c =>
                c.Resolve<FeedbackClient>(new DependencyOverride<IWebServiceEndpoint>(
                        FeedbackWebServiceOptions.UseFeedbackEndpoint(c.Resolve<IWebServiceEndpoints>())),
                    new DependencyOverride<IHttpProvider>(c.Resolve<HttpProvider>())));
            container.RegisterInterfaceAndTypeSingleton<IUserAccountClient, StandaloneWebDevUserAccountClient>();
        }

        /// <summary>
        /// These three overrides are empty, so the base adds no web service initialization and no
        /// host linking or loading.
        /// </summary>
        protected override void InitializeWebServices(IUnityContainer container)
        {
        }

        protected override void LinkHostApplicationDependencies(IUnityContainer container)
        {
        }

        protected override void LoadHostApplicationDependencies(IUnityContainer container)
        {
        }
    }
}
