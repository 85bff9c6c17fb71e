/*
 * Wires the application's services into a Unity container and then builds a few of them up front.
 * RegisterTypes maps interfaces and base classes to implementations, mostly through
 * RegistrationHelper.RegisterSingleton, with some plain RegisterType, RegisterInstance and factory
 * registrations. ResolveServices then asks the same container for several concrete types so their
 * constructors run. RegisterTypes has to finish first, since resolution relies on the mappings it
 * adds.
 */
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace MaterialConversion
{

    /// <summary>
    /// Holds no state; both methods act only on the container passed in.
    /// </summary>
    public class ContainerRegistrar
    {

        /// <summary>
        /// In Unity a later registration for the same type and name replaces an earlier one, so
        /// calling this twice on one container re-registers every mapping.
        /// </summary>
        public void RegisterTypes(IUnityContainer containerToRegister)
        {
            RegistrationHelper.RegisterSingleton<IFormatter, ValueFormatter>(containerToRegister);
            RegistrationHelper.RegisterSingleton<EnvironmentService, UsageReporter>(containerToRegister);
            RegistrationHelper.RegisterSingleton<ConfigService, ExportOptions>(containerToRegister);
            RegistrationHelper.RegisterSingleton<LicenseNotifierBase, LicenseNotifier>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IAssetService, PlacementProvider>(containerToRegister);
            RegistrationHelper.RegisterSingleton<SoundService, SoundPlayer>(containerToRegister);
            RegistrationHelper.RegisterSingleton<AppSettings, SettingsService>(containerToRegister);
            RegistrationHelper.RegisterSingleton<UploadService, AsyncNotifier>(containerToRegister);
            RegistrationHelper.RegisterSingleton<AsyncEventSourceBase, AsyncEventSource>(containerToRegister);
            RegistrationHelper.RegisterSingleton<Dialog, RefreshNotifier>(containerToRegister);
            RegistrationHelper.RegisterSingleton<RenderSynchronizer, RenderSyncService>(containerToRegister);
            RegistrationHelper.RegisterSingleton<DocumentStore, DocumentViewService>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IViewEvents, DocumentViewService>(containerToRegister);
            RegistrationHelper.RegisterSingleton<EmbeddedResources, ViewServices>(containerToRegister);
            RegistrationHelper.RegisterSingleton<ViewRegistry, DataService>(containerToRegister);
            RegistrationHelper.RegisterSingleton<RenderingStore, RenderStateStore>(containerToRegister);
            RegistrationHelper.RegisterSingleton<BimDataSource, EmptyBimDataSource>(containerToRegister);
            RegistrationHelper.RegisterSingleton<StartupService, AppServices>(containerToRegister);
            SharedServicesRegistrar.Register(containerToRegister);
            // RegisterInstance makes every resolve return the existing
            // DefaultDataPathProvider.Instance; the container never constructs a provider itself.
            containerToRegister.RegisterInstance<IDataPathProvider>(DefaultDataPathProvider.Instance);
            RegistrationHelper.RegisterSingleton<IObservableValue, StateContainer>(containerToRegister);
            // Dispatcher.CurrentDispatcher is read once, here, so the router is bound to the
            // dispatcher of whichever thread calls RegisterTypes. Called from a worker thread, it
            // would get that thread's own dispatcher, created if none exists.
            containerToRegister.RegisterInstance<CommandRouter>(
                new DispatcherCommandRouter(System.Windows.Threading.Dispatcher.CurrentDispatcher));
            // InjectionConstructor pins ShutdownHandler to the constructor taking an
            // IApplicationHost and a Logger, overriding Unity's default choice of the constructor
            // with the most parameters.
            RegistrationHelper.RegisterSingleton<ShutdownService, ShutdownHandler>(containerToRegister,
                new InjectionConstructor(typeof(IApplicationHost), typeof(Logger)));
            // RegisterType without a lifetime manager is transient: each resolve builds a new
            // LocalFileSystem, and the same holds for the other plain RegisterType lines below.
            containerToRegister.RegisterType<IFileSystem, LocalFileSystem>();
            RegistrationHelper.RegisterSingleton<IDocumentLifecycle, ApplicationEventBinder>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IUpdatable, CameraInitializer>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IDocumentEvents, DocumentEventBinder>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IFormatRegistry, FormatRegistry>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IDataStore, DataStore>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IEventSource, EventSourceService>(containerToRegister);
            RegistrationHelper.RegisterSingleton<ISceneContent, SceneContent>(containerToRegister);
            RegistrationHelper.RegisterSingleton<ICommandRegistry, CommandRegistry>(containerToRegister);
            containerToRegister.RegisterSingleton<DelegateContainerHost>();
            RegistrationHelper.RegisterSingleton<IInstanceTracker, TessellationManager>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IMeshProvider, TessellationManager>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IListObserver, ListObserver>(containerToRegister);
            containerToRegister.RegisterType<ITimerSource, TimerSource>();
            // ITimerSource has two registrations. The unnamed one above returns a fresh
            // TimerSource on every resolve. This named one, keyed by an embedded string, shares
            // one TimerSource among resolves that ask for that name.
            containerToRegister.RegisterSingleton<ITimerSource, TimerSource>(EmbeddedStrings.ReadString(3961));
            RegistrationHelper.RegisterSingleton<IBufferChannel, ChangeBuffer>(containerToRegister);
            containerToRegister.RegisterSingleton<ToolbarCommandRegistry>();
            containerToRegister.RegisterType<ISceneTranslator, ObjectChangeTranslator>();
            RegistrationHelper.RegisterSingleton<IAsyncExporter, SceneUpdater>(containerToRegister);
            containerToRegister.RegisterType<IImageConverter, RawImageConverter>();
            RegistrationHelper.RegisterSingleton<IViewportController, ChangeDispatcher>(containerToRegister);
            containerToRegister.RegisterType<IElementResolver, SceneBuilder>();
            containerToRegister.RegisterType<IRecordStore, MaterialConverter>();
            containerToRegister.RegisterType<ILightEventBinder, VisibilitySynchronizer>();
            containerToRegister.RegisterType<ISceneResolver, LightExporter>();
            containerToRegister.RegisterType<IGeometryTransformer, SceneObjectMapper>();
            RegistrationHelper.RegisterSingleton<ITextStore, TextureFileCache>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IPluginSession, MaterialCache>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IMaterialRegistry, MaterialCache>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IRefreshGate, MaterialStore>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IMaterialStore, MaterialStore>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IToolHandle, LiveSyncController>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IRequestHandler, RequestHandler>(containerToRegister);
            RegistrationHelper.RegisterSingleton<IChangeNotifier, ChangeNotifier>(containerToRegister);
            RegistrationHelper.RegisterSingleton<ICameraSetter, CameraSyncRelay>(containerToRegister);
            containerToRegister.RegisterType<ICameraTransforms, SollavexCameraConverter>();
            // Registered under a name so the unnamed ICameraReceiver slot stays free for the
            // wrapping factory below.
            RegistrationHelper.RegisterSingleton<ICameraReceiver, CameraSyncController>(containerToRegister,
                EmbeddedStrings.ReadString(3994));

            // Unnamed ICameraReceiver resolves get a CameraSyncForwarder wrapping the named
            // CameraSyncController and the IRefreshGate. Resolving by name inside the factory
            // keeps it from calling itself again. ContainerControlledLifetimeManager reuses the
            // first forwarder built.
            containerToRegister.RegisterFactory<ICameraReceiver>(
                x => new CameraSyncForwarder(
                    x.Resolve<ICameraReceiver>(EmbeddedStrings.ReadString(3994)),
                    x.Resolve<IRefreshGate>()),
                new ContainerControlledLifetimeManager());
        }
        
        /// <summary>
        /// The results are discarded: each Resolve only forces the type and its dependencies to be
        /// built, so any work in their constructors runs now rather than on first use.
        /// </summary>
        public void ResolveServices(IUnityContainer containerToRegister)
        {
            containerToRegister.Resolve<DelegateContainerHost>();
            containerToRegister.Resolve<ApplicationEventBinder>();
            containerToRegister.Resolve<EventSourceService>();
            containerToRegister.Resolve<SceneUpdater>();
            containerToRegister.Resolve<LiveSyncController>();
            containerToRegister.Resolve<NameSyncController>();
        }
    }

}
