/*
 * Sets up the plugin's services in a Unity container and then builds a few of them straight away.
 * RegisterTypes maps CAD abstractions, wrapped host APIs, dispatchers, timers, render queues and
 * factories to their Sollavex implementations. Most are registered as shared singletons, and the
 * rest are built anew on each resolve. Link must run after RegisterTypes, because it resolves
 * types that RegisterTypes registers.
 */
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Assets;
using Eltador.Sollavex.Plugin.Camera;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.RenderQueue;
using Eltador.Sollavex.Plugin.Timers;
using Eltador.Sollavex.Plugin.Toolbar;
using Unity;
using Unity.Injection;

namespace Eltador.Sollavex.Plugin.Bootstrapping
{
    public class Bootstrapper
    {
        /// <summary>
        /// Unity builds objects lazily on first Resolve, so a type can be registered before the
        /// types it depends on. Order matters only where a later call registers the same type
        /// again, because the later mapping replaces the earlier one.
        /// </summary>
        public void RegisterTypes(IUnityContainer container)
        {
            container.RegisterInterfaceAndTypeSingleton<ICadDebug, SollavexDebug>();
            container.RegisterInterfaceAndTypeSingleton<ICadEnvironment, SollavexEnvironment>();
            container.RegisterInterfaceAndTypeSingleton<ICadConfiguration, SollavexConfiguration>();
            container.RegisterInterfaceAndTypeSingleton<ICadLicense, SollavexLicense>();
            container.RegisterInterfaceAndTypeSingleton<ICadAssets, SollavexAssets>();
            container.RegisterInterfaceAndTypeSingleton<ICadSound, SollavexSound>();
            container.RegisterInterfaceAndTypeSingleton<ICadSettings, SollavexSettings>();
            container.RegisterInterfaceAndTypeSingleton<ICadUploadManagement, SollavexUploadManagement>();
            container.RegisterInterfaceAndTypeSingleton<ICadFeedbackDialog, SollavexFeedbackDialog>();
            container.RegisterInterfaceAndTypeSingleton<ICadAboutDialog, SollavexAboutDialog>();
            container.RegisterInterfaceAndTypeSingleton<ICadRenderingSync, SollavexRenderingSync>();
            container.RegisterInterfaceAndTypeSingleton<ICadDocuments, SollavexDocuments>();
            // SollavexDocuments is registered under two interfaces, and the same applies to
            // SollavexViews and SollavexMaterials. Each pair is registered separately
            // through RegisterInterfaceAndTypeSingleton.
            container.RegisterInterfaceAndTypeSingleton<ISollavexDocuments, SollavexDocuments>();
            container.RegisterInterfaceAndTypeSingleton<ICadEmbeddedData, SollavexEmbeddedData>();
            container.RegisterInterfaceAndTypeSingleton<ICadViews, SollavexViews>();
            container.RegisterInterfaceAndTypeSingleton<ISollavexViews, SollavexViews>();
            container.RegisterInterfaceAndTypeSingleton<ICadStoredRenderings, SollavexStoredRenderings>();
            container.RegisterInterfaceAndTypeSingleton<ICad, SollavexCad>();
            container.RegisterInterfaceAndTypeSingleton<ICadMaterials, SollavexMaterials>();
            container.RegisterInterfaceAndTypeSingleton<ISollavexMaterials, SollavexMaterials>();
            container.RegisterInterfaceAndTypeSingleton<IAssetPlacementStrategy, AssetPlacementStrategy>();
            container.RegisterInterfaceAndTypeSingleton<ICadSiteLocations, SollavexSiteLocations>();
            container.RegisterInterfaceAndTypeSingleton<ICadCustomObjects, SollavexCustomObjects>();

            // RegisterSingleton keeps one instance for the container's lifetime, and Link resolves
            // this one early.
            container.RegisterSingleton<IHostVersionReader, HostVersionReader>();
            container.RegisterSollavexTools();

            // The existing static instance is handed over, so every resolve returns that object
            // and the container never constructs one.
            container.RegisterInstance<ICompanyDirectoryProvider>(CompanyDirectoryProvider.Instance);

            container.RegisterInterfaceAndTypeSingleton<ICurrentRenderingStateProvider, CurrentRenderingStateProvider>();
            // Dispatcher.CurrentDispatcher belongs to the thread that runs RegisterTypes, and one
            // is created if that thread has none. So RegisterTypes has to run on the thread that
            // CadDispatcher should marshal work onto.
            container.RegisterInstance<ICadDispatcher>(new Dispatching.CadDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher));
            // The queued dispatcher's message window is made on first resolve, on the thread that resolves it (the host's UI thread).
            container.RegisterInterfaceAndTypeSingleton<Eltador.Threading.IOperatingSystemDispatcher, Eltador.Threading.WindowsDispatcher>();
            container.RegisterInterfaceAndTypeSingleton<ISollavexCadDispatcher, SollavexCadDispatcher>();

            // The InjectionConstructor picks the constructor that takes the concrete
            // NativeFileSystemProvider. Because of this, the queue does not receive the
            // IFileSystemProvider mapping below, which is the deletion-queue variant.
            container.RegisterInterfaceAndTypeSingleton<IDeletionQueue, DeletionQueue>(new InjectionConstructor(typeof(NativeFileSystemProvider), typeof(ILogger)));
            // With no lifetime manager, Unity builds a new provider on every resolve; the deletion
            // queue it works with stays a shared singleton.
            container.RegisterType<IFileSystemProvider, NativeFileSystemProviderWithDeletionQueue>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedAssetApi, WrappedAssetApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedApplicationEvents, WrappedApplicationEvents>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedCameraApi, WrappedCameraApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedDocumentApi, WrappedDocumentApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedHostApiEmbeddedData, WrappedHostApiEmbeddedData>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedMaterialApi, WrappedMaterialApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedMultiViewEvents, WrappedMultiViewEvents>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedViewApi, WrappedViewApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedVgsRegisterApi, WrappedVgsRegisterApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedNameValidationApi, WrappedNameValidationApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedUndoApi, WrappedUndoApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedSiteLocationApi, WrappedSiteLocationApi>();
            container.RegisterInterfaceAndTypeSingleton<IWrappedLayerApi, WrappedLayerApi>();

            // Transient, so each consumer gets its own timer rather than sharing one.
            container.RegisterType<ISingleTickTimer, SingleTickTimer>();
            container.RegisterSingleton<SollavexToolManager>();

            // Sessions and queues are transient, so every resolve yields a separate object. The
            // factories registered beside them are single shared instances.
            container.RegisterType<ISollavexRenderingSession, SollavexRenderingSession>();
            container.RegisterInterfaceAndTypeSingleton<IRenderingSessionFactory, RenderingSessionFactory>();
            container.RegisterType<IRenderQueue, RenderQueue.RenderQueue>();
            container.RegisterInterfaceAndTypeSingleton<IRenderQueueFactory, RenderQueueFactory>();

            container.RegisterSingleton<LiveUpdateManager>();
            container.RegisterInterfaceAndTypeSingleton<IActiveViewPaneObserver, ActiveViewPaneObserver>();

            // Registered without a lifetime, so each resolve of these parsers and factories builds
            // a fresh instance.
            container.RegisterType<ISollavexCameraParser, SollavexCameraParser>();
            container.RegisterType<ISollavexViewFactory, SollavexViewFactory>();
            container.RegisterType<ICadMaterialFactory, CadMaterialFactory>();
            container.RegisterSingleton<WrappedLocalization>();
            container.RegisterType<IAssetOperationExecutor, AssetOperationExecutor>();
        }

        /// <summary>
        /// Each Resolve here builds the object and its dependencies now, and the returned objects
        /// are discarded. LiveUpdateManager and IHostVersionReader are singletons, so later
        /// resolves get these same instances.
        /// </summary>
        public void Link(IUnityContainer container)
        {
            // These are resolved by concrete class rather than by interface. Unity can build a
            // concrete class even without its own registration.
            container.Resolve<WrappedApplicationEvents>();
            container.Resolve<WrappedMultiViewEvents>();
            container.Resolve<LiveUpdateManager>();
            container.Resolve<IHostVersionReader>();
        }
    }
}
