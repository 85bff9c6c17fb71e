/*
 * Configures the Unity container for the WPF user interface on top of BootstrapperBase. It maps UI
 * services, window factories and view models, starts two extra UI threads with their own
 * dispatchers, and resolves some objects early for the work their construction does. Each override
 * calls its base method, and the order inside each override matters: RegisterTypes ends with the
 * renderer-window-host registrations, and Link registers the error handlers before resolving
 * LinkEltadorInstanceToErrorHandler. Many dialog factories get the renderer-host dispatcher and a
 * window record through property injection, so their windows run on that thread rather than the
 * main one. A static constructor ties plugin shutdown to closing the settings and library windows.
 */
using Eltador.Account.Authentication;
using Eltador.Assets;
using Eltador.Assets.Modification;
using Eltador.Authentication;
using Eltador.Bim;
using Eltador.Bootstrapping;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Collaboration;
using Eltador.Collaboration.Bcf;
using Eltador.Commands;
using Eltador.ComputerStats;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.Execution;
using Eltador.FileSystem;
using Eltador.Gui.AboutBox;
using Eltador.Gui.Assets;
using Eltador.Gui.Authentication;
using Eltador.Gui.Bim;
using Eltador.Gui.ClickTracking;
using Eltador.Gui.Collaboration;
using Eltador.Gui.Commands;
using Eltador.Gui.Feedback;
using Eltador.Gui.GraphicsDriverVersionCheck;
using Eltador.Gui.Hotkeys;
using Eltador.Gui.Licensing;
using Eltador.Gui.Materials.Textures;
using Eltador.Gui.MaterialLibrary;
using Eltador.Gui.Progress;
using Eltador.Gui.Renderer;
using Eltador.Gui.Renderer.Help;
using Eltador.Gui.Renderer.Input;
using Eltador.Gui.RendererAssetLibrary;
using Eltador.Gui.Screenshot;
using Eltador.Gui.Settings;
using Eltador.Gui.Settings.Account;
using Eltador.Gui.Settings.General;
using Eltador.Gui.Settings.RendererWindow;
using Eltador.Gui.Settings.Visual;
using Eltador.Gui.SiteContext;
using Eltador.Gui.Threading;
using Eltador.Gui.ViewManagement;
using Eltador.Gui.VrayScene;
using Eltador.Gui.WindowManagement;
using Eltador.Hotkeys;
using Eltador.IO;
using Eltador.License;
using Eltador.Localization;
using Eltador.Materials.Textures;
using Eltador.Renderer;
using Eltador.RendererAssetLibrary;
using Eltador.RendererApi;
using Eltador.Screenshot;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.Maps;
using Eltador.UserAccounts;
using Eltador.VideoRecording;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using Application = System.Windows.Application;

namespace Eltador.Gui.Bootstrapping
{
    /// <summary>
    /// Subclasses can override RegisterRendererWindowHostTypes. The two protected properties below
    /// are set only there and stay null until it has run.
    /// </summary>
    public class UiBootstrapper : BootstrapperBase
    {
        /// <summary>
        /// This is the dispatcher of the thread named RenderWindowHostThread. Every renderer-host
        /// dialog registration reads this property as a fixed value, so it must be assigned before
        /// those registrations in the same method.
        /// </summary>
        protected EltadorUiDispatcher RendererWindowHostDispatcher { get; private set; }

        /// <summary>
        /// One record object is shared by the dialogs that get the renderer-host record. It is
        /// registered as an instance, so resolving the type returns this same object, which is also
        /// what WindowActionReporter is set up with later.
        /// </summary>
        protected RendererWindowHostWindowRecord RendererWindowHostWindowRecord { get; private set; }

        public override void Initialize(IUnityContainer container)
        {
            // The resource assembly is assigned only when none is set yet, so a value the hosting
            // process already chose is kept.
            if (Application.ResourceAssembly == null)
            {
                // Related to https://stackoverflow.com/q/33458451
                Application.ResourceAssembly = typeof(UiBootstrapper).Assembly;
            }

            base.Initialize(container);
        }

        /// <summary>
        /// A static constructor runs at most once per application domain, before the type is first
        /// used. The shutdown handler is therefore attached once, however many bootstrappers are
        /// created.
        /// </summary>
        static UiBootstrapper()
        {
            EltadorPlugin.ShuttingDown += OnShuttingDown;
        }

        /// <summary>
        /// Closes each settings, asset library and material library window through its factory.
        /// Every factory resolved here is registered as a singleton, so Resolve returns the same
        /// factory that opened the window, and Close is called on that one. A factory that was
        /// never used is constructed at this point only to be closed. If one Close throws, the
        /// calls after it are not reached.
        /// </summary>
        private static void OnShuttingDown(object sender, IUnityContainer container)
        {
            container.Resolve<VisualSettingsWindowFactory>().Close();
            container.Resolve<EltadorWindowSettingsWindowFactory>().Close();
            container.Resolve<GeneralSettingsWindowFactory>().Close();
            container.Resolve<AccountSettingsWindowFactory>().Close();
            container.Resolve<IAssetLibraryWindowFactory>().Close();
            container.Resolve<MaterialLibraryWindowFactory>().Close();
            // not in any part: CustomAssetEditorController
            // container.Resolve<CustomAssetEditorController>().Close();
        }

        /// <summary>
        /// The base registrations run first. Unity keeps the last registration for a type and name,
        /// so any mapping below replaces a base mapping of the same type and name.
        /// </summary>
        public override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            // Services registered with RegisterType and no lifetime get a new instance on every
            // resolve. Those registered with RegisterSingleton or
            // RegisterInterfaceAndTypeSingleton share one instance.
            // not in any part: NativeBalloonService
            // container.RegisterType<IBalloonService, NativeBalloonService>();
            container.RegisterSingleton<MainWindowManager>();

            // Each consumer gets its own ProgressInfo.
            container.RegisterType<IProgressInfo, ProgressInfo>();

            container.RegisterInterfaceAndTypeSingleton<IHostBlockedState, HostBlockedState>();

            container.RegisterInterfaceAndTypeSingleton<ICadProgressWindowFactory, CadProgressWindowFactory>();
            container.RegisterSingleton<TopmostWindowManager>();
            container.RegisterSingleton<BlockingOperationWindowFactory>();
            container.RegisterInterfaceAndTypeSingleton<IInteractionService, NativeDialogService>();

            // IModalDialogManager and IWindowService are both served by WindowService through the
            // shared-instance helper.
            container.RegisterInterfaceAndTypeSingleton<IModalDialogManager, WindowService>();
            container.RegisterInterfaceAndTypeSingleton<IWindowService, WindowService>();
            container.RegisterInterfaceAndTypeSingleton<IExplicitMainWindowRecord, ExplicitMainWindowRecord>();

            container.RegisterType<IAdditionalSettingsProvider, DummyAdditionalSettingsProvider>();
            container.RegisterType<IHotKeySelectHelper, HotKeySelectionHelper>();
            // Method injection: after it builds a HotKeySelector, Unity calls SetupDependencies
            // with the IHotKey registered under the name ScreenshotHotKey and the current
            // IHotKeySelectHelper and IHotKeyHandler mappings. That named hot key must be
            // registered by the time a HotKeySelector is resolved, or the resolve fails.
            container.RegisterType<HotKeySelector>(new InjectionMethod(
                nameof(HotKeySelector.SetupDependencies),
                new ResolvedParameter<IHotKey>("ScreenshotHotKey"),
                typeof(IHotKeySelectHelper),
                typeof(IHotKeyHandler)));

            // This is a named registration. Each resolve of ScreenshotHotKeyViewModel builds a
            // HotKeyViewModel around the ScreenshotHotKey instance, and InputSettingsViewModel
            // asks for exactly this name.
            container.RegisterType<HotKeyViewModel>(
                "ScreenshotHotKeyViewModel",
                new InjectionConstructor(
                    new ResolvedParameter<IHotKey>("ScreenshotHotKey")));
            // The constructor is pinned to (SettingsDataProvider, HotKeyViewModel), and the view
            // model comes from the named registration. This way the input settings edit the
            // screenshot hot key rather than an unnamed HotKeyViewModel.
            container.RegisterType<InputSettingsViewModel>(new InjectionConstructor(
                typeof(SettingsDataProvider),
                new ResolvedParameter<HotKeyViewModel>("ScreenshotHotKeyViewModel")));
            container.RegisterInterfaceAndTypeSingleton<IAssetLibraryWindowFactory, AssetLibraryWindowFactory>();
            container.RegisterType<IEltadorAssetConverter, EltadorAssetConverterAdapter>();
            container.RegisterSingleton<AssetLoadingOperationManager>();
            container.RegisterSingleton<AssetLibrarySnapshotFactory>();
            // not in any part: OfflineAssetDownloader
            // container.RegisterSingleton<OfflineAssetDownloader>();
            // not in any part: OfflineAssetsPromptFactory
            // container.RegisterSingleton<OfflineAssetsPromptFactory>();
            // not in any part: OfflineAssetDownloadObserverRegistry
            // container.RegisterSingleton<OfflineAssetDownloadObserverRegistry>();
            // not in any part: LocalCategoryProvider
            // container.RegisterSingleton<LocalCategoryProvider>();
            // not in any part: IOfflineCategoryProvider, CategoryIconProvider
            // container.RegisterInterfaceAndTypeSingleton<IOfflineCategoryProvider, CategoryIconProvider>();
            container.RegisterSingleton<MaterialLibraryWindowFactory>();
            container.RegisterSingleton<TexturePathWindowFactory>();
            container.RegisterSingleton<MaterialLoadingOperationManager>();
            container.RegisterSingleton<RecentlyImportedMaterialCache>();
            // Nothing registers IDispatcher: the licence dialogs run on the UI dispatcher.
            container.RegisterType<ILicensingWindowFactory, LicenseWindowFactory>(new InjectionConstructor(
                typeof(IWindowInteractionProvider),
                typeof(IWindowService),
                typeof(IEltadorUiDispatcher),
                typeof(Func<TrialWindow.TrialWindowViewModel>),
                typeof(Func<TrialWindow.TrialWindow>)));
            // The licence dialogs' interaction provider: owned by the "MainWindow" record, one per resolve like
            // IInteractionProvider.
            container.RegisterType<IWindowInteractionProvider, WindowInteractionProvider>(new PerResolveLifetimeManager());
            // A singleton, so the instance that Load resolves early is the one every later
            // consumer gets.
            container.RegisterSingleton<WindowLicense>();
            container.RegisterInterfaceAndTypeSingleton<IGraphicsDriverVersionCheck, GraphicsDriverVersionCheck.GraphicsDriverVersionCheck>();
            container.RegisterSingleton<AccountSettingsWindowFactory>();
            // Property injection: after constructing the AboutBox, Unity sets its DataContext to a
            // freshly resolved AboutViewModel. The box's bindings then target that view model.
            container.RegisterType<AboutBox.AboutBox>(new InjectionProperty(nameof(AboutBox.AboutBox.DataContext), new ResolvedParameter<AboutViewModel>()));
            container.RegisterType<AboutViewModel>();
            container.RegisterType<IAboutDataProvider, AboutDataProvider>();
            // RegisterSingleton with an interface and a concrete type makes every
            // IAboutBoxWindowFactory resolve return one shared AboutBoxWindowFactory.
            container.RegisterSingleton<IAboutBoxWindowFactory, AboutBoxWindowFactory>();
            container.RegisterSingleton<FeedbackWindowFactory>();
            container.RegisterInterfaceAndTypeSingleton<Uploads.IUploadsWindowFactory, Uploads.UploadsWindowFactory>();
            container.RegisterType<ILegacySettingsManager, LegacySettingsManager>();
            // LoadHostApplicationDependencies calls Run on this singleton.
            container.RegisterSingleton<AutoUpdater>();
            container.RegisterType<ISourceBoundsProvider, SourceBoundsProvider>();
            container.RegisterType<IAssetPlacementModeViewModelProvider, AssetPlacementModeViewModelProvider>();
            // not in any part: CustomAssetEditorController
            // container.RegisterSingleton<CustomAssetEditorController>();
            container.RegisterInterfaceAndTypeSingleton<IAssetPlacementDefinitionProvider, Gui.RendererAssetLibrary.AssetPlacementDefinitionProvider>();
            container.RegisterInterfaceAndTypeSingleton<IAssetContextMenuBehavior, Gui.RendererAssetLibrary.AssetContextMenuBehavior>();
            // INativeViewCreator and INativeViewEditor are both served by
            // ProxyNativeViewManagerWithoutLiveViewport. Link also resolves the concrete type, so
            // the instance exists once Link has run.
            container.RegisterInterfaceAndTypeSingleton<INativeViewCreator, ProxyNativeViewManagerWithoutLiveViewport>();
            container.RegisterInterfaceAndTypeSingleton<INativeViewEditor, ProxyNativeViewManagerWithoutLiveViewport>();
            // The image provider is transient, while its factory below is one shared instance.
            container.RegisterType<ICollaborationImageProvider, CollaborationImageProvider>();
            container.RegisterInterfaceAndTypeSingleton<ICollaborationImageProviderFactory, CollaborationImageProviderFactory>();
            container.RegisterInterfaceAndTypeSingleton<IGeneralSettingsWindowFactory, Settings.General.GeneralSettingsWindowFactory>();
            container.RegisterInterfaceAndTypeSingleton<ViewManagement.Cad.IViewListWindowFactory, ViewManagement.Cad.ViewListWindowFactory>();
            container.RegisterInterfaceAndTypeSingleton<IToolbarPanelState, ToolbarPanelState>();
            container.RegisterSingleton<HelpPanelState>();
            container.RegisterInterfaceAndTypeSingleton<Gui.Materials.Textures.TextureSourceProvider.IFallbackImageProvider, Gui.Materials.Textures.TextureSourceProvider.FallbackImageProvider>();
            container.RegisterInterfaceAndTypeSingleton<ITextureSlotCollector, Gui.Materials.Textures.TextureSlotCollector>();
            container.RegisterType<Gui.Materials.Textures.ITextureSlotInteractionService, Gui.Materials.Textures.TextureSlotInteractionService>();
            // This is registered as a ready-made object, so every consumer sees the Factor
            // transformation style and the container never builds its own provider.
            container.RegisterInstance<Gui.Materials.Textures.ITextureTransformationStyleProvider>(
                new Gui.Materials.Textures.TextureTransformationStyleProvider(Gui.Materials.Textures.TransformationStyle.Factor));
            container.RegisterType<ITextureSlotFileValidator, Gui.Materials.Textures.TextureSlotFileValidator>();
            container.RegisterType<IFilenameValidationInteractionService, Gui.Materials.Textures.FilenameValidationInteractionService>();
            // Pinning the five listed parameter types stops Unity from choosing a constructor by
            // its default rule of taking the one with the most parameters.
            container.RegisterType<ViewManagement.Cad.IViewListViewModelsAggregator, ViewManagement.Cad.ViewListViewModelsAggregator>(
                new InjectionConstructor(typeof(IViewListProvider), typeof(ICadDispatcher), typeof(ILanguagesProvider), typeof(ICadDocuments), typeof(ICadViews)));
            container.RegisterSingleton<ViewItemViewModelAggregator>();
            // not in any part: SafeClipboard
            // container.RegisterType<ISafeClipboard, SafeClipboard>();
            container.RegisterInterfaceAndTypeSingleton<IBimDataProvider, DummyBimDataProvider>();
            container.RegisterInterfaceAndTypeSingleton<ICachedBimDataProvider, CachedBimDataProvider>();

            // This path is computed once, at registration, from the user's Personal (Documents)
            // folder. It is then passed to WindowStateStore as a constant third constructor
            // argument, so the store does not see a later change to that folder.
            string legacyCompanyDirectory = CompanyDirectoryProvider.Instance.GetLegacyCompanyDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            container.RegisterSingleton<WindowStateStore>(new InjectionConstructor(
                typeof(IFileSystemProvider),
                typeof(ILogger),
                legacyCompanyDirectory));

            // Link resolves this early, before it resolves LinkEltadorInstanceToErrorHandler.
            container.RegisterInterfaceAndTypeSingleton<ICrashFeedbackHandler, ShowCrashWindowOnCrashAndSurveyRequest>();

            container.RegisterInterfaceAndTypeSingleton<IHyperlinkContentFactory, HyperlinkContentFactory>();

            container.RegisterInterfaceAndTypeSingleton<IMapTileProvider, MapTileProvider>();
            container.RegisterInterfaceAndTypeSingleton<IGeocodingClient, GeocodingClient>();
            // PerResolveLifetimeManager: within one Resolve call, the same
            // SiteContextPanelViewModel is reused wherever the object graph needs it. Each new
            // Resolve call builds a new one.
            container.RegisterType<SiteContextPanelViewModel>(new PerResolveLifetimeManager());

            container.RegisterInterfaceAndTypeSingleton<IMultiAssetPlacementManager, MultiAssetPlacementManager>();

            // These registrations come last and sit in a virtual method, so a subclass can replace
            // them. Because they spawn a UI thread, calling RegisterTypes also starts that thread.
            RegisterRendererWindowHostTypes(container);
        }

        /// <summary>
        /// Creates the renderer-host UI thread and its dispatcher, then registers renderer-side
        /// services and dialog factories that are handed that dispatcher. The factories fall into
        /// two groups: one gets a new NullWindowRecord, and the other gets the shared
        /// RendererWindowHostWindowRecord that RendererWindowHostMessageBox and
        /// WindowActionReporter are also set up with.
        /// </summary>
        protected virtual void RegisterRendererWindowHostTypes(IUnityContainer container)
        {
            container.RegisterSingleton<RendererWindowManager>();

            // The record is created before the message box and the factories that receive it. Each
            // call of this method replaces the property with a new record.
            RendererWindowHostWindowRecord = new RendererWindowHostWindowRecord();
            container.RegisterInstance(RendererWindowHostWindowRecord);

            // Static setup: from here on, RendererWindowHostMessageBox holds this record.
            RendererWindowHostMessageBox.Initialize(RendererWindowHostWindowRecord);

            // Dispatcher.FromThread returns null for a thread that has no dispatcher yet.
            // SpawnUiThread must therefore return only after the new thread's dispatcher exists;
            // otherwise the EltadorUiDispatcher below wraps null.
            Thread thread = UiThreadFactory.SpawnUiThread("RenderWindowHostThread");

            RendererWindowHostDispatcher = new EltadorUiDispatcher(System.Windows.Threading.Dispatcher.FromThread(thread));
            container.RegisterInterfaceAndTypeSingleton<IRendererWindowHostManager, RendererWindowHostManager>();

            // Load resolves InputDeviceHandler early, so this singleton exists before the base
            // Load runs.
            container.RegisterSingleton<KeyInputHandler>();
            container.RegisterSingleton<InputDeviceHandler>();
            container.RegisterInterfaceAndTypeSingleton<IRendererWindowInteractionProvider, Eltador.Gui.Renderer.RendererWindowInteractionProvider>();

            container.RegisterSingleton<ScreenshotExecutor>();
            // ScreenshotInteractionService is transient, but each instance receives the
            // renderer-host dispatcher as a constant second constructor argument.
            container.RegisterType<ScreenshotInteractionService>(new InjectionConstructor(
                typeof(IRendererWindowInteractionProvider),
                RendererWindowHostDispatcher));
            // The dispatcher is set by property injection after construction. It is therefore not
            // yet available inside the factory's constructor.
            container.RegisterInterfaceAndTypeSingleton<IRendererProgressWindowFactory, RendererProgressWindowFactory>(new InjectionProperty(nameof(RendererProgressWindowFactory.EltadorDispatcher), RendererWindowHostDispatcher));
            container.RegisterSingleton<RendererWindowHostFactory>(new InjectionProperty(nameof(RendererWindowHostFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                                                          new InjectionProperty(nameof(RendererWindowHostFactory.WindowRecord), new NullWindowRecord()));
            // The NullWindowRecord is created once, here at registration, and the same object is
            // injected into every LoadingWindowFactory resolved later, even though the factory
            // itself is transient. The panel factory below works the same way.
            container.RegisterType<LoadingWindowFactory>(new InjectionProperty(nameof(LoadingWindowFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                                                         new InjectionProperty(nameof(LoadingWindowFactory.WindowRecord), new NullWindowRecord()));
            container.RegisterType<RendererWindowPanelFactory>(new InjectionProperty(nameof(RendererWindowPanelFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                                                                    new InjectionProperty(nameof(RendererWindowPanelFactory.WindowRecord), new NullWindowRecord()));

            // From here on, the factories receive the shared RendererWindowHostWindowRecord
            // instead of a NullWindowRecord.
            container.RegisterType<ViewportImageWindowFactory>(new InjectionProperty(nameof(ViewportImageWindowFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                                                               new InjectionProperty(nameof(ViewportImageWindowFactory.WindowRecord), RendererWindowHostWindowRecord));
            container.RegisterInterfaceAndTypeSingleton<IVraySceneDialogFactory, VraySceneDialogFactory>(
                new InjectionProperty(nameof(VraySceneDialogFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                new InjectionProperty(nameof(VraySceneDialogFactory.WindowRecord), RendererWindowHostWindowRecord));

            container.RegisterInterfaceAndTypeSingleton<IVrayExportLimitationsDialogFactory, VrayExportLimitationsDialogFactory>(
                new InjectionProperty(nameof(VrayExportLimitationsDialogFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                new InjectionProperty(nameof(VrayExportLimitationsDialogFactory.WindowRecord), RendererWindowHostWindowRecord));
            container.RegisterInterfaceAndTypeSingleton<IBatchRenderingDialogFactory, BatchRenderingDialogFactory>(
                new InjectionProperty(nameof(BatchRenderingDialogFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                new InjectionProperty(nameof(BatchRenderingDialogFactory.WindowRecord), RendererWindowHostWindowRecord));
            // OnShuttingDown also resolves this factory by its concrete type. That works because
            // both the interface and the type are registered as one shared instance.
            container.RegisterInterfaceAndTypeSingleton<IVisualSettingsWindowFactory, VisualSettingsWindowFactory>(
                new InjectionProperty(nameof(VisualSettingsWindowFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                new InjectionProperty(nameof(VisualSettingsWindowFactory.WindowRecord), RendererWindowHostWindowRecord));
            container.RegisterSingleton<EltadorWindowSettingsWindowFactory>(
                new InjectionProperty(nameof(EltadorWindowSettingsWindowFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                new InjectionProperty(nameof(EltadorWindowSettingsWindowFactory.WindowRecord), RendererWindowHostWindowRecord));
            container.RegisterSingleton<SiteContextImportDialogFactory>(
                new InjectionProperty(nameof(SiteContextImportDialogFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                new InjectionProperty(nameof(SiteContextImportDialogFactory.WindowRecord), RendererWindowHostWindowRecord));
            container.RegisterSingleton<RemoveSiteContextPromptFactory>(
                new InjectionProperty(nameof(RemoveSiteContextPromptFactory.EltadorDispatcher), RendererWindowHostDispatcher),
                new InjectionProperty(nameof(RemoveSiteContextPromptFactory.WindowRecord), RendererWindowHostWindowRecord));

            // The dispatcher is the constant first constructor argument; IEltadorInstance is
            // resolved from the container.
            container.RegisterInterfaceAndTypeSingleton<IVideoEditor, Eltador.VideoRecording.VideoEditor>(
                new InjectionConstructor(RendererWindowHostDispatcher, typeof(IEltadorInstance)));
            // This asks for the concrete RendererWindowInteractionProvider, not the interface. It
            // still gets the same singleton, because the type is registered with
            // RegisterInterfaceAndTypeSingleton.
            // not in any part: BcfInteractiveImportHelper
            // container.RegisterType<BcfInteractiveImportHelper>(
            //     new InjectionConstructor(
            //         typeof(Eltador.Renderer.IRendererActiveDocumentObserver),
            //         typeof(BcfImporterExporter),
            //         typeof(Eltador.Gui.Renderer.RendererWindowInteractionProvider)));
            container.RegisterType<Renderer.Commands.TakeScreenshotUiCommand>(
                new InjectionConstructor(typeof(TakeScreenshotCommand), new ResolvedParameter<IHotKey>("ScreenshotHotKey")));
            // BimPanelViewModel stays transient, but every instance gets the renderer-host
            // dispatcher through its EltadorUiDispatcher property.
            container.RegisterType<BimPanelViewModel>(
                new InjectionProperty(nameof(BimPanelViewModel.EltadorUiDispatcher), RendererWindowHostDispatcher));

            // All fifteen constructor parameters are pinned. The third is the dispatcher value,
            // and the rest are resolved by type, including IAssetMouseState, which is registered
            // just below. Registration order does not matter here, because nothing is built until
            // the first resolve.
            container.RegisterInterfaceAndTypeSingleton<IRendererAssetInteractionController, RendererAssetInteractionController>(
                new InjectionConstructor(
                    typeof(IEltadorInstance),
                    typeof(IRendererAssetWorldState),
                    RendererWindowHostDispatcher,
                    typeof(IEltadorView),
                    typeof(WorldExport.IModifiableWorldTree),
                    typeof(IModifiableMaterialsCollection),
                    typeof(IAssetMouseState),
                    typeof(AssetLibraryModeController),
                    typeof(AssetPreviewController),
                    typeof(IHostVersionReader),
                    typeof(IAssetModificator),
                    typeof(Eltador.Renderer.IRendererActiveDocumentObserver),
                    typeof(EltadorViewIdManager),
                    typeof(IAssetPlacementDefinitionProvider),
                    typeof(ILogger)));
            // AssetMouseState does not take the interaction controller directly. The nested
            // LinkToRendererAssetInteractionController type is resolved later, in
            // LinkHostApplicationDependencies. The dispatcher is the last constructor argument.
            container.RegisterInterfaceAndTypeSingleton<IAssetMouseState, AssetMouseState>(
                new InjectionConstructor(
                    typeof(AssetLibraryModeController),
                    typeof(Eltador.Renderer.RendererAssetWorldState),
                    typeof(IEltadorInstance),
                    RendererWindowHostDispatcher));
        }

        /// <summary>
        /// Adds login, authentication and HTTP services after the base web service registrations.
        /// </summary>
        protected override void RegisterWebServiceTypes(IUnityContainer container)
        {
            base.RegisterWebServiceTypes(container);
            container.RegisterSingleton<ExtendedLoginDialogFactory>();
            // The third argument is a localized title string read once, when this line runs. Every
            // view model built later gets that same text, even if the language changes afterwards.
            container.RegisterType<ExtendedLoginDialogViewModel>(new InjectionConstructor(
                typeof(IAuthenticationManager),
                typeof(IFileSystemProvider),
                Eltador.Localization.Authentication.UserAccount_Title_Text));
            container.RegisterSingleton<ChaosOAuthProviders>();
            // Both authentication interfaces map to the same concrete manager type through the
            // shared-instance helper.
            container.RegisterInterfaceAndTypeSingleton<IAuthenticationManager, ChaosAuthenticationManager>();
            container.RegisterInterfaceAndTypeSingleton<IChaosAuthenticationManager, ChaosAuthenticationManager>();
            // With ContainerControlledLifetimeManager, the factory lambda runs on the first
            // resolve only, and its result is reused. It reads the endpoint set, selects the
            // account endpoint from it, and builds AccountClient with that endpoint overriding
            // every IWebServiceEndpoint dependency in that one resolve.
            container.RegisterFactory<Account.Client.IAccountClient>(c =>
            {
                var endpoints = c.Resolve<Endpoints.IWebServiceEndpoints>();
                return c.Resolve<Account.Client.AccountClient>(
                    new DependencyOverride<IWebServiceEndpoint>(Account.AccountWebServiceOptions.UseAccountEndpoint(endpoints)));
            }, new ContainerControlledLifetimeManager());
            // The token provider and the HTTP providers are transient, so each resolve builds new
            // ones.
            container.RegisterType<IAuthenticationTokenProvider, UserAccounts.UserAccountAuthenticationTokenProvider>();
            container.RegisterType<IAuthenticateHttpProvider, TokenAuthenticateHttpProvider>();
            container.RegisterType<IHttpProviders, HttpProviders>();
        }
        
        /// <summary>
        /// Creates the input device handler and the licence singleton before the base Load, so
        /// whatever their constructors do happens first. The returned objects are not kept here;
        /// the singleton lifetimes keep them alive.
        /// </summary>
        public override void Load(IUnityContainer container)
        {
            container.Resolve<InputDeviceHandler>();
            container.Resolve<WindowLicense>();
            base.Load(container);
        }

        /// <summary>
        /// RunClassConstructor forces the static constructors of the two Identifier types to run
        /// now. The runtime runs a static constructor at most once, so running it here does not
        /// repeat it if it already ran. DependencyInjector gets the container only after base.Link.
        /// </summary>
        public override void Link(IUnityContainer container)
        {
            RuntimeHelpers.RunClassConstructor(typeof(Eltador.Core.Gui.Identifier).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Eltador.Core.Gui.Renderer.Identifier).TypeHandle);
            base.Link(container);
            DependencyInjector.Initialize(container);

            // The error handlers must be registered before LinkEltadorInstanceToErrorHandler is
            // resolved below.
            SetupEltadorErrorHandlers(container);

            // These two resolves create the singletons now rather than on first use.
            container.Resolve<ProxyNativeViewManagerWithoutLiveViewport>();
            container.Resolve<ICrashFeedbackHandler>();

            container.Resolve<LinkEltadorInstanceToErrorHandler>();
        }

        /// <summary>
        /// After the base link, the three nested types are resolved only for what their
        /// construction does. The resolved objects are discarded here.
        /// </summary>
        protected override void LinkHostApplicationDependencies(IUnityContainer container)
        {
            base.LinkHostApplicationDependencies(container);

            container.Resolve<AssetMouseState.LinkToRendererAssetInteractionController>();
            container.Resolve<AssetLibrarySourceState.LinkToRendererAssetInteractionController>();
            container.Resolve<AssetLibrarySourceState.LinkToAssetPlacementController>();
        }

        /// <summary>
        /// Sets up a separate error-handling UI thread with its own dispatcher. It builds the
        /// WindowService and NativeDialogService by hand instead of taking the container's
        /// WindowService singleton. These objects are then injected as fixed values into the error
        /// handler registrations. Each call spawns another thread.
        /// </summary>
        private void SetupEltadorErrorHandlers(IUnityContainer container)
        {
            EltadorUiDispatcher dispatcher = new EltadorUiDispatcher(System.Windows.Threading.Dispatcher.FromThread(UiThreadFactory.SpawnUiThread("EltadorErrorHandlerThread")));
            // Only TopmostWindowManager comes from the container; the window service gets a
            // NullWindowRecord.
            WindowService windowService = new WindowService(new NullWindowRecord(), container.Resolve<TopmostWindowManager>());
            NativeDialogService nativeDialogService = new NativeDialogService()
                                                      {
                                                          EltadorDispatcher = dispatcher,
                                                          WindowService = windowService
                                                      };


            container.RegisterSingleton<CriticalFeedbackWindowFactory>(new InjectionProperty(nameof(CriticalFeedbackWindowFactory.EltadorDispatcher), dispatcher),
                                                                       new InjectionProperty(nameof(CriticalFeedbackWindowFactory.WindowRecord), new NullWindowRecord()));

            // The InteractionProvider is created once, here, and held by the singleton error
            // handler through property injection.
            container.RegisterSingleton<EltadorErrorHandler>(new InjectionProperty(nameof(EltadorErrorHandler.UiDispatcher), dispatcher),
                                                                   new InjectionProperty(nameof(EltadorErrorHandler.InteractionProvider), new InteractionProvider(nativeDialogService)));
            // Besides the dispatcher value, this asks for the concrete RendererWindowHostManager
            // type rather than IRendererWindowHostManager. That type is registered with the
            // shared-instance helper in RegisterRendererWindowHostTypes.
            container.RegisterSingleton<StartupErrorHandler>(new InjectionConstructor(
                typeof(ComputerStatsInquirer),
                typeof(IModalDialogManager),
                typeof(IProcessProvider),
                dispatcher,
                typeof(CriticalFeedbackWindowFactory),
                typeof(RendererWindowHostManager),
                typeof(ILogger)));
        }

        /// <summary>
        /// After the base step, this gives WindowActionReporter its record and logger before
        /// enabling it, shows the first-steps window, runs the updater, and then sets up click and
        /// hot key tracking.
        /// </summary>
        protected override void LoadHostApplicationDependencies(IUnityContainer container)
        {
            base.LoadHostApplicationDependencies(container);

            ILoggerFactory loggerFactory = container.Resolve<ILoggerFactory>();
            ILogger logger = loggerFactory.CreateLogger("WindowActionReporter");
            // The record resolved here is the instance registered in
            // RegisterRendererWindowHostTypes, so that method must have run first.
            WindowActionReporter.SetupDependencies(container.Resolve<RendererWindowHostWindowRecord>(), logger);
            WindowActionReporter.IsEnabled = true;
            container.Resolve<FirstStepsWindowFactory>().Show();
            container.Resolve<AutoUpdater>().Run();
            // Only InvalidOperationException is caught. When it is thrown, the remaining steps in
            // the block are skipped and the exception is logged under ClickTracking. Any other
            // exception propagates.
            try
            {
                Eltador.Core.Gui.ClickTracking.ClickTracking.StartClickTracking();
                // The color picker control joins click tracking through its preview
                // left-button-down event.
                Eltador.Core.Gui.ClickTracking.ClickTracking.RegisterForClickTracking<Xceed.Wpf.Toolkit.ColorPicker>(UIElement.PreviewMouseLeftButtonDownEvent, null);

                HotkeyReporter.SetupDependencies(container.Resolve<IHotKey>("ScreenshotHotKey"));
                // Resolves the collector and registers that object as an instance, so later
                // resolves of UserActionCollector return this same object.
                container.RegisterInstance(container.Resolve<UserActionCollector>());
            }
            catch (InvalidOperationException e)
            {
                loggerFactory.CreateLogger("ClickTracking").LogException(e);
            }
        }

        /// <summary>
        /// Applies culture-specific property constraints for the given culture. An
        /// InvalidOperationException is logged and startup continues; other exception types
        /// propagate.
        /// </summary>
        protected override void InitializeLanguageSpecificDependencies(IUnityContainer container, CultureInfo cultureInfo)
        {
            try
            {
                Eltador.Core.Gui.CultureSpecificPropertyConstraints.Apply(cultureInfo);
            }
            catch (InvalidOperationException e)
            {
                container.Resolve<ILoggerFactory>().CreateLogger("CultureSpecificPropertyConstraints").LogException(e);
            }
        }
    }
}
