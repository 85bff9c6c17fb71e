#region Using Directives

using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.License;
using Eltador.UserAccount;
using Eltador.UserAccount.Client;
using Eltador.UploadsMigration;
using Eltador.VideoRecording;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using Eltador.ComputerStats;
using Eltador.Registry;
using Eltador.Time;
using Eltador.Hotkeys;
using Eltador.Hmd;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.EltadorSettings.Legacy;
using Eltador.EltadorSettings.Localization;
using Eltador.EltadorViews;
using Eltador.Collaboration;
using Eltador.StandaloneExport;
using Eltador.WebStandalone;
using Eltador.WebStandalone.Client;
using Eltador.AssetDeployment.Clients;
using Eltador.AssetDeployment.Clients.Legacy;
using Eltador.AssetDeployment.Clients;
using Eltador.Assets;
using Eltador.Assets.Placement;
using Eltador.AssetsModernApi;
using Eltador.Cad.EmbeddedData;
using Eltador.Auralization;
using Eltador.Endpoints;
using Eltador.License.Client;
using Eltador.License.Utils;
using Eltador.MaterialDeployment.Adapter;
using Eltador.MaterialDeployment.Adapter.Clients;
using Eltador.Network;
using Eltador.Feedback;
using Eltador.Execution;
using Eltador.Feedback.Client;
using Eltador.Versioning;
using Eltador.Versioning.Client;
using Eltador.LanguageReporting;
using Eltador.LanguageReporting.Client;
using Eltador.ClickTracking.Client;
using Eltador.ClickTracking;
using Eltador.SystemInformation;
using Eltador.ViewManagement;
using Eltador.DynamicMarshal;
using Eltador.EltadorSettings;
using Eltador.Bim;
using Eltador.Content;
using Eltador.Materials;
using Eltador.Materials.Library;
using Eltador.Materials.ExchangeableExport;
using Eltador.Panorama;
using Eltador.Panorama.Client;
using Eltador.PromoCodes;
using Eltador.RendererAssetLibrary;
using Eltador.BimTrack.Integration;
using Eltador.Collaboration.Service;
using static Eltador.Collaboration.CollaborationIssue;
using Eltador.Localization.Client;
using Eltador.Localization;
using Eltador.Materials.Textures;
using Eltador.Panorama.Models;
using Eltador.SiteContext.Elevation;
using Eltador.WorldExport;
using Eltador.Screenshot;
using Eltador.SiteContext;

#endregion

namespace Eltador.Bootstrapping
{
  /// <summary>
  /// Base implementation for a bootstrapper that a host application uses to initialize Eltador.
  /// </summary>
  public class BootstrapperBase
  {
    #region Bootstrapper Members

    /// <summary>
    /// Registers types in a given dependency injection container.
    /// Types are registered so that dependency injection can be used.
    /// </summary>
    /// <param name="container">Container in which types are registered.</param>
    public virtual void RegisterTypes(IUnityContainer container)
    {
      // Install the logger extension.
      container.AddNewExtension<LoggerUnityExtension>();

      // Get the company directory for the current environment.
      // The user may have it remapped to something different.
      string companyDirectory = CompanyDirectoryProvider.Instance.GetLegacyCompanyDirectory (Environment.GetFolderPath(Environment.SpecialFolder.Personal));
      // Special path to archive legacy settings.
      string legacySettingsPath = Path.Combine (companyDirectory, @"Settings\");
      // Create the legacy offline directory
      string legacyOfflineDirectory = Path.Combine (companyDirectory, @"Panoramas\");

      // Provide the company directory provider so every Eltador adapter can use it
      container.RegisterInstance<ICompanyDirectoryProvider>(CompanyDirectoryProvider.Instance);

      RegisterDispatchers(container);

      // Global interaction provider in case we need it
      container.RegisterType<IInteractionProvider, InteractionProvider>(new PerResolveLifetimeManager());

      // Needs registration because of the passed factory method CreateNativeEltadorWrapper
      container.RegisterFactory<IEltadorApiNative>(CreateNativeEltadorWrapper, new ContainerControlledLifetimeManager());

      // Needs forwarding because of the forwarding instead of a direct dependency injection
      container.RegisterFactory<IDynamicLoadedLibrary>(CreateDynamicLoader);

      container.RegisterType<IHorizonTexturesProvider, HorizonTexturesProvider>();

      container.RegisterInterfaceAndTypeSingleton<IDeletionQueue, DeletionQueue>(
        new InjectionConstructor(typeof (NativeFileSystemProvider), typeof (ILogger)));
      container.RegisterType<IFileSystemProvider, NativeFileSystemProviderWithDeletionQueue>();

      // Registry provider.
      container.RegisterInterfaceAndTypeSingleton<IRegistryProvider, NativeRegistryProvider>();

      // Hotkey provider.
      container.RegisterInterfaceAndTypeSingleton<IHotKeyHandler, HotKeyHandler>();

      // Legacy settings import. Legacy Settings are in separate namespaces and name-conflict.
      container.RegisterType<ILegacySettingsImporter, LegacySettingsImporter>();
      container.RegisterType<global::Eltador.EltadorSettings.Legacy.ISettingsProvider, FileSystemSettingsProvider>();

      // Register common project settings. These are independent of any specific CAD/DCC.
      container.RegisterSingleton<IProjectSettings, XmlProjectSettings>();

      /* Settings data provider singleton. Specify which directory to use for legacy settings import.
       * The provider will detect existing legacy settings inside the directory and apply them
       * to Common settings. */
      container.RegisterInterfaceAndTypeSingleton<ISettingsDataProvider, SettingsDataProvider>
        (new InjectionConstructor(typeof (SettingsSerializer), typeof (IFileSystemProvider), typeof (ILogger),
                                  legacySettingsPath));

      // Create the singleton for visual settings.
      container.RegisterSingleton<VisualSettingsManager>();

      // The feedback setting data provider (uses the SettingsDataProvider)
      container.RegisterSingleton<FeedbackSettingsDataProvider>(
        new InjectionConstructor(typeof (SettingsSerializer), typeof (SettingsDataProvider)));

      container.RegisterInterfaceAndTypeSingleton<IDateTimeProvider, LicenseDateTimeProvider>();

      // License
      container.RegisterInterfaceAndTypeSingleton<IEltadorLicense, EltadorLicense>();

      container.RegisterInterfaceAndTypeSingleton<IApiCaptureState, ApiCaptureState>();

      container.RegisterType<ICryptoLicenseWrapper, CryptoLicenseWrapper>();
      container.RegisterType<IFingerprintProvider, FingerprintProvider>();
      container.RegisterType<ILicenseKeyStorage, LicenseKeyStorage>();
      container.RegisterType<IGracePeriodTokenStorage, GracePeriodTokenStorage>();
      container.RegisterType<ILicenseMetadataProvider, LicenseMetadataProvider>();

      // States
      container.RegisterSingleton<ApiCaptureState>();
      container.RegisterSingleton<VideoCaptureState>();
      container.RegisterSingleton<PanoramaCaptureState>();
      container.RegisterSingleton<ScreenshotCaptureState>();
      container.RegisterSingleton<BatchRenderingCaptureState>();

      container.RegisterInterfaceAndTypeSingleton<INavigationState, NavigationState>();
      container.RegisterSingleton<StandaloneExportState>();
      container.RegisterType<IStandaloneExporter, StandaloneExporter>();
      container.RegisterType<IWebStandaloneProvider, WebStandaloneProvider>(new ContainerControlledLifetimeManager());

      container.RegisterInterfaceAndTypeSingleton<ILicenseLogic, LicenseLogic>();

      container.RegisterSingleton<MiniMapState>();

      container.RegisterInterfaceAndTypeSingleton<ISafeFrameManager, SafeFrameManager>();
      container.RegisterType<ISettingsConverter, SettingsConverter>();
      container.RegisterType<ISettingsSanitizer, SettingsSanitizer>();
      container.RegisterInterfaceAndTypeSingleton<ILanguagesProvider, LanguagesProvider>();
      container.RegisterInterfaceAndTypeSingleton<IEmbeddedEltadorViewsProviderFactory, EmbeddedEltadorViewsProviderFactory>();
      container.RegisterInterfaceAndTypeSingleton<IEmbeddedSettingsProviderFactory, EmbeddedSettingsProviderFactory>();
      container.RegisterInterfaceAndTypeSingleton<IEmbeddedCollaborationIssuesProviderFactory, EmbeddedCollaborationIssuesProviderFactory>();

      container.RegisterInterfaceAndTypeSingleton<IWebProxyProvider, WebProxyProvider>();
      container.RegisterInterfaceAndTypeSingleton<IHttpProvider, HttpProvider>();

      container.RegisterInterfaceAndTypeSingleton<IPanoramaProvider, PanoramaProvider>();
      container.RegisterInterfaceAndTypeSingleton<ILocalPanoramaProvider, LocalPanoramaProvider>(new InjectionConstructor(typeof (ILogger), typeof (IFileSystemProvider), legacyOfflineDirectory));
      container.RegisterType<IAccountPanoramaProvider, AccountPanoramaProvider>();
      container.RegisterType<IOnlinePanoramaProvider, OnlinePanoramaProvider>();

      container.RegisterType<IUserDataProvider, UserDataProvider>();
      container.RegisterType<IPanoramaCreator, PanoramaCreator>();

      // hmd
      container.RegisterInterfaceAndTypeSingleton<IHmdState, HmdState>();

      // Registration for commands available for calling
      container.RegisterInterfaceAndTypeSingleton<ICameraSyncState, CameraSyncState>();
      container.RegisterInterfaceAndTypeSingleton<IEltadorCameraProjectionState, EltadorCameraProjectionState>();

      // Provider service for opening file system context menu.
      container.RegisterType<IEltadorFileSystemProvider, EltadorFileSystemProvider>();

      // WarehouseDataProvider
      container.RegisterSingleton<RegistryInquirer>();

      // ApplicationDirectories
      container.RegisterType<IApplicationDirectories, ApplicationDirectories>();

      // Version reading
      container.RegisterType<IProductVersionReader, ProductVersionReader>();
      container.RegisterType<IRendererVersionReader, RendererVersionReader>();

      // Splash screen
      container.RegisterType<IImageLoader, ImageLoader>();
      container.RegisterType<IVideoTextureHandler, VideoTextureHandler>();

      // Material export
      container.RegisterType<IAlphaMaskExtractor, AlphaMaskExtractor>();
      container.RegisterType<IExportMaterialCreator, ExportMaterialCreator>();

      container.RegisterInterfaceAndTypeSingleton<IUploadsMigrationDataProvider, UploadsMigrationDataProvider>();

      container.RegisterSingleton<UploadsMigrationState>();
      container.RegisterSingleton<UserAccountStateProvider>();

      // Selection providing
      container.RegisterInterfaceAndTypeSingleton<ISelectionState, SelectionState>();

      // Application state
      container.RegisterInterfaceAndTypeSingleton<IBimModeApplicationState, ApplicationState>();

      // Collaboration related
      container.RegisterInterfaceAndTypeSingleton<ICollaborationIssuesProviderFactory, CollaborationComponentsMixedFactory>();
      container.RegisterInterfaceAndTypeSingleton<ICollaborationAuthenticatorFactory, CollaborationComponentsMixedFactory>();
      container.RegisterInterfaceAndTypeSingleton<ICollaborationSettingsProvider, CollaborationSettingsProvider>();

      // Video editor gridline settings manager.
      container.RegisterSingleton<VideoEditorGridlineManager>();

      // Video path management
      container.RegisterSingleton<VideoPathFileManager>();

      container.RegisterInterfaceAndTypeSingleton<IApplicationState, ApplicationState>();
      container.RegisterType<IErrorHandlerConfiguration, ErrorHandlerConfiguration>();

      // Process mockup to start external applications etc.
      container.RegisterType<IProcessProvider, ProcessProvider>();

      container.RegisterType<ISystemInformationProvider, SystemInformationProvider>();
      container.RegisterSingleton<ComputerStatsInquirer>();
      container.RegisterInterfaceAndTypeSingleton<IEltadorInstance, EltadorInstance>();
      container.RegisterType<IRendererLogger, RendererLogger>();

      // Viewport information service
      container.RegisterInterfaceAndTypeSingleton<IViewportInformationProvider, DummyViewportInformationProvider>();

      // Sound
      container.RegisterInterfaceAndTypeSingleton<IAuralizationLogic, NoAuralizationLogic>();

      // Assets
      container.RegisterType<ILocalAssetSourceFactory, LocalAssetSourceFactory>();
      container.RegisterInterfaceAndTypeSingleton<IAssetLibrarySourceState, AssetLibrarySourceState>();
      container.RegisterSingleton<AssetEnvironment>();

      container.RegisterInterfaceAndTypeSingleton<IFavoritesManager, FavoritesManager>();
      container.RegisterInterfaceAndTypeSingleton<INewContentItemManager, NewContentItemManager>();

      container.RegisterSingleton<LocalAssetIndex>();
      container.RegisterSingleton<OfflineAssetIndex>();
      container.RegisterType<IAssetNameProvider, AssetNameProvider>();

      // Materials
      container.RegisterType<IBumpMapTypeDetector, BumpMapTypeDetector>();

      // Views
      container.RegisterType<IFavoriteViewSyncer, FavoriteViewSyncer>();
      container.RegisterInterfaceAndTypeSingleton<IViewListProvider, ProxyViewListProvider>();
      container.RegisterInterfaceAndTypeSingleton<IEltadorViewDataManager, EltadorViewDataManager>();

      // Rendering related behaviour
      container.RegisterInterfaceAndTypeSingleton<IRendererSettingsUpdater, RendererSettingsUpdater>();
      container.RegisterSingleton<RendererResourcesUpdater>();
      container.RegisterInterfaceAndTypeSingleton<IRendererSunAndLocationObserver, RendererSunAndLocationObserver>();
      container.RegisterInterfaceAndTypeSingleton<IRendererCameraObserver, RendererCameraObserver>();
      container.RegisterInterfaceAndTypeSingleton<IRendererCameraSetter, RendererCameraSetter>();
      container.RegisterSingleton<CameraParamsBuilder>();
      container.RegisterSingleton<SunSettingsUpdater>();
      container.RegisterInterfaceAndTypeSingleton<IRendererRayTracedSunShadowsState, RendererRayTracedSunShadowsState>();

      // Serialization
      container.RegisterType<IExternalTypeRepositoryProvider, DummyExternalTypeRepositoryProvider>();
      container.RegisterInterfaceAndTypeSingleton<ITypeNameResolver, TypeNameResolver>();
      container.RegisterInterfaceAndTypeSingleton<IEltadorViewsSerializer, EltadorViewsSerializer>
        (new InjectionConstructor(typeof (ITypeNameResolver)));
      container.RegisterInterfaceAndTypeSingleton<IEltadorViewsSerializer, EltadorViewsSerializer>();

      // Window caption manager
      container.RegisterInterfaceAndTypeSingleton<IEltadorWindowCaptionManager, EltadorWindowCaptionManager>();

      // Pre initialization commands
      container.RegisterType<IPreInitCommandsCollector, PreInitCommandsCollector>();

      // Register injectable generic setting type
      container.RegisterFactory(typeof (ISetting<>), BootstrapSetting.Factory);

      container.RegisterInterfaceAndTypeSingleton<IRendererActiveDocumentObserver, RendererActiveDocumentObserver>();

      // BimTrack integration
      container.RegisterInterfaceAndTypeSingleton<IBimTrackApiClient, BimTrackApiClient>();
      container.RegisterSingleton<BimTrackOAuthProvider>();

      string settingsPath = Path.Combine (legacySettingsPath, "Collaboration");
      container.RegisterSingleton<CollaborationLocalSettingsStore> (new InjectionConstructor (typeof (IFileSystemProvider), typeof (IHostVersionReader), settingsPath));
      container.RegisterInterfaceAndTypeSingleton<ICollaborationSettingsProvider, CollaborationSettingsProvider> ();

      // WorldExport
      container.RegisterType<WorldGraphDebugger> ();

      // PromoCodes
      container.RegisterInterfaceAndTypeSingleton<IPromoCodeStorage, PromoCodeStorage> ();
      container.RegisterType<IExportIdFormatter, ExportIdFormatter> ();

      // Material Library
      container.RegisterSingleton<MaterialFavoritesManager>();

      // Exchangeable Materials
      container.RegisterType<IExchangeableMaterialExporter, ExchangeableMaterialExporter> ();

      // RendererAssetWorldState
      container.RegisterInterfaceAndTypeSingleton<IRendererAssetWorldState, RendererAssetWorldState> ();

      // Sync
      container.RegisterInterfaceAndTypeSingleton<IAssetPlacementController, AssetPlacementController>();
      container.RegisterInterfaceAndTypeSingleton<IAssetPlacementModeProvider, DummyAssetPlacementModeProvider>();
      container.RegisterInterfaceAndTypeSingleton<IAssetPlacementModeAdapter, DummyAssetPlacementModeAdapter>();

      // Asset placement
      container.RegisterSingleton<AssetLibraryModeController>();
      container.RegisterSingleton<AssetLibraryModeState>();

      // Native Massing
      container.RegisterInterfaceAndTypeSingleton<IRendererNativeMassingsWorldState, RendererNativeMassingsWorldState>();

      // Offline
      container.RegisterInterfaceAndTypeSingleton<IModelLocationDataProvider, ModelLocationDataProvider>();

      // Site context
      container.RegisterInterfaceAndTypeSingleton<ISiteContextProvider, SiteContext.OpenStreetMap.InstancedSiteContextProvider>();
      container.RegisterInterfaceAndTypeSingleton<IElevationProvider, GmrtElevationProvider>();
      container.RegisterInterfaceAndTypeSingleton<ISiteContextVisualizer, SiteContextVisualizer>();
      container.RegisterInterfaceAndTypeSingleton<ISiteContextController, SiteContextController>();
      container.RegisterInterfaceAndTypeSingleton<ISiteContextStorage, SiteContextStorage>();
      container.RegisterSingleton<SiteContextState>();
      container.RegisterSingleton<SiteContextModeState>();

      // Dependency injection for web services clients

      RegisterWebServiceTypes (container);

      // Host application depending services
      RegisterHostApplicationTypes (container);
    }

    /// <summary>
    /// Registers the dispatchers of the thread that bootstraps (the host's UI thread).
    /// </summary>
    protected virtual void RegisterDispatchers (IUnityContainer container)
    {
      // Register Eltador UI dispatcher for Eltador Common
      container.RegisterInstance<IEltadorUiDispatcher>(new EltadorUiDispatcher(Dispatcher.CurrentDispatcher));

      // Register CAD dispatcher for Eltador Common
      container.RegisterInstance<ICadDispatcher>(new CadDispatcher(Dispatcher.CurrentDispatcher));
    }

    protected virtual void RegisterHostApplicationTypes (IUnityContainer container)
    {
      container.RegisterType<ILogFileCollector, RevitPluginLogFileCollector>("RevitPluginLogFileCollector");
      container.RegisterType<ILogFileCollector, SketchupPluginLogFileCollector>("SketchupPluginLogFileCollector");
      container.RegisterType<ILogFileCollector, RhinoPluginLogFileCollector>("RhinoPluginLogFileCollector");
      container.RegisterType<ILogFileCollector, ArchicadPluginLogFileCollector>("ArchicadPluginLogFileCollector");
      container.RegisterType<ILogFileCollector, SollavexPluginLogFileCollector>("SollavexPluginLogFileCollector");
      container.RegisterType<ILogFileCollector, CustomAssetEditorLogFileCollector>("CustomAssetEditorLogFileCollector");

      container.RegisterType<ILogFileCollector, BootErrorLogFileCollector>("BootErrorLogFileCollector");
      container.RegisterType<ILogFileCollector, EltadorLogFileCollector>("EltadorLogFileCollector");
      container.RegisterType<ILogFileCollector, WindowsEventLogFileCollector>("WindowsEventLogFileCollector");
    }

    protected virtual void RegisterWebServiceTypes (IUnityContainer container)
    {
      container.RegisterType<IClientLicenseCrypto, ClientLicenseCrypto>();
      container.RegisterType<IClientHttpCrypto, ClientHttpCrypto>();
      container.RegisterSingleton<ICertificateProvider, CertificateProvider>();

      container.RegisterInterfaceAndTypeSingleton<IWebServiceEndpoints, WebServicesEndpoints>();
      container.RegisterInterfaceAndTypeSingleton<IAssetComponentResolver, AssetComponentResolver>();
      container.RegisterSingleton<IContentProviderProvider, ContentProviderProvider>();

      container.RegisterInterfaceAndTypeSingleton<IMaterialDeploymentClient, MaterialDeploymentClient>();
      container.RegisterFactory<IMaterialClient>(c => c.Resolve<MaterialClient>(new DependencyOverride<IWebServiceEndpoint>(MaterialDeploymentWebServiceOptions.UseMaterialDeploymentEndpoint(c.Resolve<IWebServiceEndpoints>()))));
      container.RegisterFactory<MaterialDeployment.Adapter.Clients.IAccessCodeClient>(c => c.Resolve<MaterialDeployment.Adapter.Clients.AccessCodeClient>(new DependencyOverride<IWebServiceEndpoint>(MaterialDeploymentWebServiceOptions.UseMaterialDeploymentEndpoint(c.Resolve<IWebServiceEndpoints>()))));
      container.RegisterFactory<IFeedbackClient>(c => c.Resolve<FeedbackClient>(new DependencyOverride<IWebServiceEndpoint>(FeedbackWebServiceOptions.UseFeedbackEndpoint(c.Resolve<IWebServiceEndpoints>()))));
      container.RegisterFactory<IPanoramaClient>(c => c.Resolve<PanoramaClient>(new DependencyOverride<IWebServiceEndpoint>(PanoramaWebServiceOptions.UsePanoramaEndpoint(c.Resolve<IWebServiceEndpoints>()))));
      container.RegisterFactory<ILegacyPanoramaClient>(c => c.Resolve<LegacyPanoramaClient>(new DependencyOverride<IWebServiceEndpoint>(PanoramaWebServiceOptions.UseLegacyPanoramaEndpoint(c.Resolve<IWebServiceEndpoints>()))));
      container.RegisterFactory<IVersioningClient>(c => c.Resolve<VersioningClient>(new DependencyOverride<IWebServiceEndpoint>(VersioningWebServiceOptions.UseVersioningEndpoint(c.Resolve<IWebServiceEndpoints>()))));
      container.RegisterFactory<IOnlineWebStandaloneClient>(c => c.Resolve<OnlineWebStandaloneClient>(new DependencyOverride<IWebServiceEndpoint>(WebStandaloneWebServiceOptions.UseWebStandaloneEndpoint(c.Resolve<IWebServiceEndpoints>()))));
      container.RegisterFactory<IAccountWebStandaloneClient>(c => c.Resolve<AccountWebStandaloneClient>(new DependencyOverride<IWebServiceEndpoint>(WebStandaloneWebServiceOptions.UseWebStandaloneEndpoint(c.Resolve<IWebServiceEndpoints>()))));

      // Asset deployment tool
      container.RegisterFactory<IAssetIconClient>(CreateAssetClient<AssetIconClient>, new ContainerControlledLifetimeManager());

      // asset deployment 1
      container.RegisterFactory<IAssetRenderDataApiClient>(CreateLegacyAssetClient<AssetRenderDataApiClient>);

      // asset deployment 2
      container.RegisterFactory<AssetDeployment.Clients.IAccessCodeClient>(CreateAssetClient<AssetDeployment.Clients.AccessCodeClient>);
      container.RegisterFactory<IAccessGroupApiClient>(CreateAssetClient<AccessGroupApiClient>);
      container.RegisterFactory<IAssetApiClient>(CreateAssetClient<AssetApiClient>);
      container.RegisterFactory<ICategoryApiClient>(CreateAssetClient<CategoryApiClient>);
      container.RegisterFactory<IContentProviderApiClient>(CreateAssetClient<ContentProviderApiClient>, new ContainerControlledLifetimeManager());
      container.RegisterFactory<AssetDeployment.Clients.ILanguageApiClient>(CreateAssetClient<LanguageApiClient>);
      container.RegisterFactory<IAssetRenderDataApiClient>(CreateAssetClient<AssetRenderDataApiClient>);
      container.RegisterFactory<ITagApiClient>(CreateAssetClient<TagApiClient>);
      container.RegisterFactory<IMetadataApiClient>(CreateAssetClient<MetadataApiClient>);


      container.RegisterInterfaceAndTypeSingleton<ICategoryQueryExecutor, AssetQueryExecutor>();
      container.RegisterInterfaceAndTypeSingleton<IAssetQueryExecutor, AssetQueryExecutor>();
      container.RegisterInterfaceAndTypeSingleton<IOfflineAssetMemoryCache, AssetQueryExecutor>();
      container.RegisterSingleton<AssetRendererDataProvider>();
      container.RegisterType<IAssetRendererDataProvider, AssetRendererDataProvider>();
      container.RegisterType<IAssetRendererDefinitionProvider, AssetRendererDataProvider>();
      container.RegisterInterfaceAndTypeSingleton<IRpcReplacementProvider, RpcReplacementProvider>();
 
      container.RegisterFactory<ILicenseClient>(c =>
      {
        IClientHttpCrypto httpCrypto = c.Resolve<IClientHttpCrypto>();
        IHttpProvider http = c.Resolve<IHttpProvider>();
        http = new SignatureValidatingHttpProvider(httpCrypto, http);
       return c.Resolve<LicenseClient> (new DependencyOverride<IWebServiceEndpoint>(LicenseWebServiceOptions.UseLicenseEndpoint(c.Resolve<IWebServiceEndpoints>())), new DependencyOverride<IHttpProvider>(http));
      });
      container.RegisterFactory<IUserAccountClient> (c => c.Resolve<UserAccountClient> (new DependencyOverride<IWebServiceEndpoint> (UserAccountWebServiceOptions.UseUserAccountEndpoint (c.Resolve<IWebServiceEndpoints> ()))));
      container.RegisterType<ILanguageReportClient, LanguageReportClient>();
      container.RegisterType<IClickTrackingClient, ClickTrackingClient>();

      container.RegisterFactory<ILicenseServerConnectionTester>(c => c.Resolve<LicenseServerConnectionTester>(new DependencyOverride<IWebServiceEndpoint>(LicenseWebServiceOptions.UseLicenseEndpoint(c.Resolve<IWebServiceEndpoints>()))));
    }

    /// <summary>
    /// Special factory method to force instantiation of the dynamic eltador wrapper.
    /// </summary>
    /// <param name="container">Container to load types from.</param>
    /// <returns>Instance of a dynamically loaded lib.</returns>
    public static IDynamicLoadedLibrary CreateDynamicLoader(IUnityContainer container)
    {
      return container.Resolve<IEltadorApiNative>() as IDynamicLoadedLibrary;
    }

    /// <summary>
    /// Special factory method to force instantiation of the eltador wrapper.
    /// </summary>
    /// <param name="container">Container to load types from.</param>
    /// <returns>Instance of wrapper class bond to dll with path specified in configuration.</returns>
    public static IEltadorApiNative CreateNativeEltadorWrapper (IUnityContainer container)
    {
      var marshal = container.Resolve<DynamicMarshalBuilder> (new DependencyOverride<string> ("Eltador"));
      var path = Path.Combine (container.Resolve<IApplicationDirectories>().PathToRendererBinaries, "Eltador.dll");

      return marshal.Create<IEltadorApiNative> (path, null);
    }

    /// <summary>
    /// Initializes languages specific types
    /// </summary>
    /// <param name="container">Container to load types from.</param>
    /// <param name="cultureInfo">Culture info of the active language</param>
    protected virtual void InitializeLanguageSpecificDependencies (IUnityContainer container, CultureInfo cultureInfo)
    {
    }

    #endregion
    
    public virtual void Initialize(IUnityContainer container)
    {
      ApplyLoggingConfig (container);

      // Before anything that may call a web service (the licence reads its keys as soon as it is created).
      InitializeWebServices (container);

      var settingsDataProvider = container.Resolve<SettingsDataProvider>();
      settingsDataProvider.InitializeSettings();
      
      // Instantiate VisualSettingsManager for monitoring.
      container.Resolve<VisualSettingsManager> ();
      container.Resolve<AssetLibraryModeController>();

      // Set language specific dependencies
      SetActiveLanguage(container, settingsDataProvider);

      // Initialize local view repository if it exists
      container.Resolve<TypeNameResolver>().InitializeLocalRepository();

      InitializeAssetLibrary(container, settingsDataProvider);
    }

    private void InitializeAssetLibrary (IUnityContainer container, SettingsDataProvider settingsDataProvider)
    {
      if (!settingsDataProvider.CurrentSettingsData.GetValue<Setting.UseOfflineAssets, bool>())
        return;

      if (string.IsNullOrEmpty (settingsDataProvider.CurrentSettingsData.GetValue<Setting.OfflineAssetsDirectory, string>()))
        return;

      container.Resolve<OfflineAssetIndex>().FillIndexAsync();
    }

    protected virtual void InitializeWebServices (IUnityContainer container)
    {
      container.Resolve<LoadWebservicesEndpointType>();
    }

    // Apply Logging configuration concerning the log level.
    private static void ApplyLoggingConfig(IUnityContainer container)
    {
      var projectSettings = container.Resolve<IProjectSettings>();
      var loggerFactory = container.Resolve<ILoggerFactory>();
      loggerFactory.GlobalLogLevel = projectSettings.LogLevel;
      projectSettings.PropertyChanged += (_, e) =>
      {
        if (e.PropertyName == nameof(projectSettings.LogLevel))
          loggerFactory.GlobalLogLevel = projectSettings.LogLevel;
      };
    }

    /// <summary>
    /// Activates current language saved in settings
    /// </summary>
    /// <param name="container">Dependency injection container</param>
    /// <param name="settingsProvider">Settings provider</param>
    private void SetActiveLanguage (IUnityContainer container, SettingsDataProvider settingsProvider)
    {
      var languagesProvider = container.Resolve<ILanguagesProvider>();
      var settings = settingsProvider.CurrentSettingsData;
      var langSetting = settings.GetSetting<Setting.Language>().Value;

      languagesProvider.SetActiveLanguage (langSetting.Value);

      // See if the user has an explicit language setting available:
      // Otherwise the installer language is used.
      if (!settings.HasExplicitValue<Setting.Language>())
      {
        var installerSettings = new DeploymentSettingsProvider (new NativeRegistryProvider());
        var installerLanguage = installerSettings.InstallerLanguage;

        languagesProvider.SetActiveLanguage (installerLanguage);
        langSetting.Value = installerLanguage;
      }

      // Set the language-dependent page properties
      InitializeLanguageSpecificDependencies (container, languagesProvider.ActiveLanguage);
    }

    #region Bootstrapper Members

    protected virtual void LinkHostApplicationDependencies (IUnityContainer container)
    {
      container.Resolve<BindScreenshotToGlobalHotkey> ();
    }

    /// <summary>
    /// Call this method after all <see cref="RegisterTypes"/> operations have been done
    /// but the <see cref="Load"/> operations have not started yet.
    /// </summary>
    public virtual void Link(IUnityContainer container)
    {
      // Often used by instance factory method injection by type in application specific frameworks.
      LinkHostApplicationDependencies (container);
      
      // Link dynamic lib type with instance.
      container.Resolve<LinkEltadorInstanceToDynamicLoadedLibrary>();

      // Enabling stdout logging in renderer
      container.Resolve<EnableRendererConsole>();

      // Register shutdown listeners e.g. Tracing if switched on.
      container.Resolve<IEltadorInstance>().RegisterShuttingDownListeners();

#if DEBUG
      // Enable CAD object logging.
      AddCadDebugLogging (container);

#endif
    }

    /// <summary>
    /// Registers some stuff required for doc/view debugging and adds debug logging to embedded data
    /// </summary>
    [Conditional("DEBUG")]
    protected virtual void AddCadDebugLogging (IUnityContainer container)
    {
      container.Resolve<DocumentDebugLogger>();
      var embeddedData = container.Resolve<ICadEmbeddedData>();

      container.Resolve<EmbeddedDataDebugLogger>(new DependencyOverride<ICadEmbeddedDataObjects>(embeddedData.EltadorViews));
      container.Resolve<EmbeddedDataDebugLogger>(new DependencyOverride<ICadEmbeddedDataObjects>(embeddedData.VisualSettingPresets));
      container.Resolve<EmbeddedDataDebugLogger>(new DependencyOverride<ICadEmbeddedDataObjects>(embeddedData.CollaborationIssues));
      container.Resolve<EmbeddedDataDebugLogger>(new DependencyOverride<ICadEmbeddedDataObjects>(embeddedData.SiteContextConfiguration));
      container.Resolve<EmbeddedDataDebugLogger>(new DependencyOverride<ICadEmbeddedDataObjects>(embeddedData.SiteContextData));

      container.Resolve<ViewDebugLogger>();
    }

    /// <summary>
    /// Calls load methods because the bootstrapper has no complete load method it can call.
    /// </summary>
    protected virtual void LoadHostApplicationDependencies(IUnityContainer container)
    {
      container.Resolve<ILicenseLogic>();
      container.Resolve<RendererResourcesUpdater>();
      container.Resolve<IRendererSettingsUpdater>();
      container.Resolve<RendererSunAndLocationObserver>();
      container.Resolve<ISiteContextController>();
    }

    /// <summary>
    /// Loads previously injected services from a container.
    /// Call this method after all <see cref="RegisterTypes"/> and <see cref="Link"/> operations have been done.
    /// </summary>
    public virtual void Load(IUnityContainer container)
    {
      LoadHostApplicationDependencies(container);

      // Caption manager
      container.Resolve<IEltadorWindowCaptionManager>();

      // View manager
      container.Resolve<IEltadorViewDataManager>();

      // Camera param setter
      container.Resolve<IEltadorCameraProjectionState>();

      // Selection Binding server
      container.Resolve<ISelectionState>();

      container.Resolve<INavigationState>();

      SetGpuDependentSettings (container);
    }

    private void SetGpuDependentSettings (IUnityContainer container)
    {
      // Workaround Hard Coding is needed because product decided to
      // not release the Dlss and RayTracing settings for every GPU.
      SettingsDataProvider settingsDataProvider = container.Resolve<SettingsDataProvider>();
      GpuFeaturesDesc gpuFeatures = container.Resolve<ComputerStatsInquirer>().GetGpuFeatures();
      if (!settingsDataProvider.CurrentSettingsData.HasExplicitValue<Setting.RtxRaytracing>())
      {
        settingsDataProvider.CurrentSettingsData
          .SetValue<Setting.RtxRaytracing, bool>(gpuFeatures.IsHardwareRaytracingSupported);
      }

      if (!settingsDataProvider.CurrentSettingsData.HasExplicitValue<Setting.UseDlss>())
      {
        settingsDataProvider.CurrentSettingsData.SetValue<Setting.UseDlss, bool>(gpuFeatures.IsDlssSpported);
        settingsDataProvider.CurrentSettingsData
          .SetValue<Setting.UseNvidiaGlobalIlluminationDenoiser, bool>(gpuFeatures.IsDlssSpported);
      }
    }

    #endregion

    private static T CreateAssetClient<T> (IUnityContainer container)
    {
      var endpoints = container.Resolve<IWebServiceEndpoints>();
      return container.Resolve<T>(new DependencyOverride<IWebServiceEndpoint>(Eltador.AssetDeployment.AssetDeploymentWebServiceOptions.UseLegacyAssetDeploymentEndpoint(endpoints)));
    }

    private static T CreateLegacyAssetClient<T> (IUnityContainer container)
    {
      var endpoints = container.Resolve<IWebServiceEndpoints>();
      return container.Resolve<T>(new DependencyOverride<IWebServiceEndpoint>(Eltador.AssetDeployment.AssetDeploymentWebServiceOptions.UseLegacyAssetDeploymentEndpoint(endpoints)));
    }

  }
}
