/*
 * Fills a Microsoft.Extensions.DependencyInjection service collection with the types the Revit
 * plugin resolves: Revit implementations of the CAD-neutral ICad interfaces, remote-connection and
 * process helpers, document and world-tree observers, material, asset, view and rendering-sync
 * services, and the parsers, factories and placement strategies they use. Registering only records
 * descriptors, and no instance is built here; construction happens later, when a provider built
 * from the collection is asked for a type. Three call styles appear: the helpers
 * RegisterInterfaceAndTypeSingleton, RegisterType and RegisterSingleton, the library's
 * AddTransient, and one TryAddTransient whose effect depends on what was registered before it.
 */
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.Remote;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;
using Eltador.Execution;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Revit.Plugin.Assets;
using Eltador.Revit.Plugin.Assets.Placement;
using Eltador.Revit.Plugin.Bim;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.EmbeddedData;
using Eltador.Revit.Plugin.Materials;
using Eltador.Revit.Plugin.Materials.MaterialEditor;
using Eltador.Revit.Plugin.Materials.Textures;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Revit.Plugin.RenderingSync.Geometry;
using Eltador.Revit.Plugin.RenderingSync.Lights;
using Eltador.Revit.Plugin.RenderingSync.VRay;
using Eltador.Revit.Plugin.Sounds;
using Eltador.Revit.Plugin.SiteLocations;
using Eltador.Revit.Plugin.UserInterface;
using Eltador.Revit.Plugin.Views;
using Eltador.Threading;
using Eltador.WorldExport;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Eltador.Revit.Plugin.DependencyInjection
{
  public class Bootstrapper
  {
    /// <summary>
    /// Only a provider built after this call sees these registrations. When one service type has
    /// several descriptors in the collection, the library returns the last of them for a
    /// single-service request, so the order of the calls below can decide which class is handed
    /// out.
    /// </summary>
    public void RegisterTypes(IServiceCollection container)
    {
      // Each CAD-neutral interface is paired with its Revit class, so consumers that ask for
      // ICadDocuments, ICadViews, ICadMaterials and the rest receive the Revit implementation.
      container.RegisterInterfaceAndTypeSingleton<ICadEnvironment, RevitEnvironment>();
      container.RegisterInterfaceAndTypeSingleton<ICadConfiguration, RevitConfiguration>();
      container.RegisterInterfaceAndTypeSingleton<ICadLicense, RevitLicense>();
      container.RegisterInterfaceAndTypeSingleton<ICadAssets, RevitAssets>();
      container.RegisterInterfaceAndTypeSingleton<ICadSound, RevitSound>();
      container.RegisterInterfaceAndTypeSingleton<ICadSettings, RevitSettings>();
      container.RegisterInterfaceAndTypeSingleton<ICadUploadManagement, RevitUploadManagement>();
      container.RegisterInterfaceAndTypeSingleton<ICadFeedbackDialog, RevitFeedbackDialog>();
      container.RegisterInterfaceAndTypeSingleton<ICadAboutDialog, RevitAboutDialog>();
      container.RegisterInterfaceAndTypeSingleton<ICadRenderingSync, RenderingSync.RevitRenderingSync>();
      container.RegisterInterfaceAndTypeSingleton<ICadDocuments, RevitDocuments>();
      container.RegisterInterfaceAndTypeSingleton<ICadEmbeddedData, RevitEmbeddedData>();
      container.RegisterInterfaceAndTypeSingleton<ICadViews, RevitViews>();
      container.RegisterInterfaceAndTypeSingleton<ICadStoredRenderings, RevitStoredRenderings>();
      container.RegisterInterfaceAndTypeSingleton<ICad, RevitCad>();
      container.RegisterInterfaceAndTypeSingleton<IAdditionalRenderingAssetPaths, AdditionalRenderingAssetPaths>();
      container.RegisterInterfaceAndTypeSingleton<IRevitVersionInformation, RevitVersionInformation>();
      container.RegisterInterfaceAndTypeSingleton<ICadMaterials, RevitMaterials>();
      container.RegisterInterfaceAndTypeSingleton<ICadSiteLocations, RevitSiteLocations>();
      container.RegisterInterfaceAndTypeSingleton<ICadCustomObjects, RevitCustomObjects>();

      // ICadConsumer is served by RemoteCadConsumer, while RemoteCadServer is registered only as
      // its own class with AddTransient, so each request for it yields a new instance.
      container.RegisterInterfaceAndTypeSingleton<ICadConsumer, RemoteCadConsumer>();
      container.AddTransient<RemoteCadServer>();
      container.RegisterType<IProcessProvider, ProcessProvider>();
      container.RegisterType<IProcessStartInfoProvider, EltadorProcessStartInfoProvider>();
      container.RegisterType<ISpecialPaths, SpecialPaths>();
      container.RegisterType<IFileSystemProvider, NativeFileSystemProvider>();

      // ICadDispatcher is the dispatcher ListenToAssetPathChanges uses to run document-information
      // updates with DispatchSource.External.
      container.RegisterInterfaceAndTypeSingleton<ICadDispatcher, RevitCadDispatcher>();
      container.RegisterType<ICadConnectionRestartDispatcher, CadConnectionRestartDispatcher>();

      // RevitIniObserver and IDocumentObserver are constructor arguments of
      // ListenToAssetPathChanges, which activates the ini observer with the Revit version name and
      // asks the document observer to resend document information when asset paths change.
      container.RegisterSingleton<RevitIniObserver>();
      container.RegisterInterfaceAndTypeSingleton<IAdditionalRenderingAssetPaths, AdditionalRenderingAssetPaths>();
      container.RegisterInterfaceAndTypeSingleton<IDocumentObserver, DocumentObserver>();
      container.RegisterSingleton<DocumentChangeIgnorer>();
      // RevitModifiableWorldTree is listed under both IModifiableWorldTree and
      // IRevitModifiableWorldTree, so a request for either interface is answered with this class.
      container.RegisterInterfaceAndTypeSingleton<IModifiableWorldTree, RevitModifiableWorldTree>();
      container.RegisterInterfaceAndTypeSingleton<IRevitModifiableWorldTree, RevitModifiableWorldTree>();
      container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, ModifiableMaterialsCollection>();
      container.RegisterSingleton<SoundSourceHelper>();
      container.RegisterSingleton<AssetPlacementContext>();
      container.RegisterSingleton<CurrentRenderingStateProvider>();
      container.RegisterSingleton<RevitBestViewSuggestion>();
      container.RegisterSingleton<RevitLiveCameraObserver>();
      // RevitCameraSync is also offered as transient further down; that registration is only
      // tried, so this singleton registration stays in effect.
      container.RegisterSingleton<Views.RevitCameraSync>();
      // RevitDocuments raises DocumentOpened, DocumentClosed, DocumentRenamed and
      // ActiveDocumentChanged through this ISynchronizedEventQueue rather than invoking those
      // handlers directly.
      container.RegisterInterfaceAndTypeSingleton<ISynchronizedEventQueue, SynchronizedEventQueue>();
      container.RegisterType<IMaterialSourceSelector, MaterialSourceSelector>();
      container.RegisterType<IMaterialStorage, MaterialStorage>();
      container.RegisterInterfaceAndTypeSingleton<IMaterialUpdater, MaterialUpdater>();
      container.RegisterType<INativeMaterialCreator, NativeMaterialCreator>();
      container.RegisterInterfaceAndTypeSingleton<IMaterialCombiner, MaterialCombiner>();
      // RevitMaterialFactory resolves a RevitMaterial for a given Revit Material and document
      // through the service provider.
      container.RegisterType<IRevitMaterialFactory, RevitMaterialFactory>();
      // From here most entries add a concrete class with AddTransient and no interface: every
      // request builds a fresh instance, and a consumer must name the class itself to receive it.
      container.AddTransient<TexturePathUpdater>();
      container.RegisterType<IFileLocator, FileLocator>();
      container.RegisterType<IEltadorAssetFamilyCreator, EltadorAssetFamilyCreator>();
      container.RegisterType<IEltadorFamilyPathHelper, EltadorFamilyPathHelper>();
      container.AddTransient<GraphicsOverrideParser>();
      container.RegisterType<IGraphicsOverrideProvider, GraphicsOverrideProvider>();
      container.AddTransient<ListenToAssetPathChanges>();
      container.AddTransient<SunAndLocationParser>();
      container.AddTransient<ModelLocationParser>();
      container.RegisterType<IRevitTransactionExecutor, RevitTransactionExecutor>();
      container.AddTransient<RevitTransactionSanitizer>();
      container.AddTransient<RevitGeometryParser>();
      // ExportContextFactory, like RevitRenderingSessionFactory and RevitBimElementFactory below,
      // holds the IServiceProvider and resolves its product with per-call values passed as
      // DependencyOverride arguments.
      container.AddTransient<ExportContextFactory>();
      container.AddTransient<RevitLiveCamera>();
      container.AddTransient<RevitUtils>();
      container.AddTransient<MaterialParser>();
      container.AddTransient<VideoTextureExtractor>();
      container.AddTransient<AssetFinder>();
      container.AddTransient<ViewEditor>();
      container.AddTransient<DesignOptionsDifferenceCalculator>();
      container.AddTransient<ViewDifferenceCalculator>();
      container.AddTransient<IniParser>();
      container.AddTransient<RibbonLogic>();
      container.AddTransient<LightParser>();
      container.AddTransient<SoundParser>();
      container.AddTransient<EltadorAssetManager>();
      container.AddTransient<DocumentHelper>();
      container.AddTransient<FaceProvider>();
      container.AddTransient<DocumentElementCounter>();
      container.AddTransient<WorkplanePlacementStrategy>();
      container.AddTransient<SurfacePlacementStrategy>();
      container.AddTransient<LinkedFamilyPlacementStrategy>();
      container.AddTransient<RevitRenderingSessionFactory>();
      container.TryAddTransient<Views.RevitCameraSync>();
      container.AddTransient<RevitAssetOperationExecutor>();
      container.AddTransient<BimElementReader>();
      container.AddTransient<RevitBimElementFactory>();
      container.AddTransient<SurfaceSoundSourcePlacementStrategy>();
      container.AddTransient<WorkplaneSoundSourcePlacementStrategy>();
      container.AddTransient<RevitVRaySceneNamesParser>();
      // RevitViewFactory resolves a RevitView for a document and a View3D the same way.
      container.RegisterType<IRevitViewFactory, RevitViewFactory>();
      container.RegisterType<ICameraExporter, CameraExporter>();
    }
  }
}
