/*
 * Fills the service collection with everything the Revit plugin resolves: the Revit versions of
 * the shared CAD interfaces, the remote CAD connection, threading, document observation, world
 * export, materials, sound sources and asset placement. Most entries go through the project's own
 * Register* helpers. The rest use AddTransient from Microsoft.Extensions.DependencyInjection,
 * which builds a new instance on each resolution. ExportContextFactory, for one, receives the
 * service provider itself and resolves ExportContext with per-call overrides.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Remote;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Views;
using Eltador.Execution;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Threading;
using Eltador.WorldExport;
using Eltador.Revit.Plugin.Auralization;
using Eltador.Revit.Plugin.EltadorAssets;
using Eltador.Revit.Plugin.EltadorAssets.Placement;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.MaterialEditor;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.Ribbon;
using Eltador.Revit.Plugin.SceneManagement;
using Eltador.Revit.Plugin.SiteLocations;
using Eltador.Revit.Plugin.Threading;
using Eltador.Revit.Plugin.UpdateLogic;

namespace Eltador.Revit.Plugin.Bootstrapping
{
   /// <summary>
   /// Bootstrapper for registering and initializing classes.
   /// </summary>
   public class Bootstrapper
   {
      /// <summary>
      /// Registers all types.
      /// </summary>
      public void RegisterTypes(IServiceCollection container)
      {
         // Revit implementations of the shared CAD abstraction interfaces. Code written against
         // the ICad* types reaches Revit through these classes.
         container.RegisterInterfaceAndTypeSingleton<Eltador.Cad.ICadDebug, RevitDebug>();
         container.RegisterInterfaceAndTypeSingleton<Cad.ICadEnvironment, RevitEnvironment>();
         container.RegisterInterfaceAndTypeSingleton<Cad.ICadConfiguration, RevitConfiguration>();
         container.RegisterInterfaceAndTypeSingleton<Cad.ICadLicense, RevitLicense>();

         container.RegisterInterfaceAndTypeSingleton<Cad.Assets.ICadAssets, RevitAssets>();
         container.RegisterInterfaceAndTypeSingleton<Cad.Sounds.ICadSound, RevitSound>();

         container.RegisterInterfaceAndTypeSingleton<Cad.ICadSettings, RevitSettings>();
         container.RegisterInterfaceAndTypeSingleton<Cad.ICadUploadManagement, RevitUploadManagement>();
         container.RegisterInterfaceAndTypeSingleton<Cad.ICadFeedbackDialog, RevitFeedbackDialog>();
         container.RegisterInterfaceAndTypeSingleton<ICadAboutDialog, RevitAboutDialog>();
         container.RegisterInterfaceAndTypeSingleton<Cad.RenderingSync.ICadRenderingSync, RevitRenderingSync>();
         container.RegisterInterfaceAndTypeSingleton<Cad.Documents.ICadDocuments, RevitDocuments>();
         container.RegisterInterfaceAndTypeSingleton<Cad.EmbeddedData.ICadEmbeddedData, EmbeddedData.RevitEmbeddedData>();
         container.RegisterInterfaceAndTypeSingleton<ICadViews, RevitViews>();

         container.RegisterInterfaceAndTypeSingleton<ICadStoredRenderings, RevitStoredRenderings>();

         //Special and application level singletons
         container.RegisterInterfaceAndTypeSingleton<ICad, RevitCad>();
         container.RegisterInterfaceAndTypeSingleton<IAdditionalRenderingAssetPaths, AdditionalRenderingAssetPaths>();
         container.RegisterInterfaceAndTypeSingleton<IRevitVersionInformation, RevitVersionInformation>();
         container.RegisterInterfaceAndTypeSingleton<Cad.Materials.ICadMaterials, MaterialEditor.RevitMaterials>();
         container.RegisterInterfaceAndTypeSingleton<ICadSiteLocations, Export.RevitSiteLocations>();
         container.RegisterInterfaceAndTypeSingleton<ICadCustomObjects, RevitCustomObjects>();


         //Cad Remote
         container.RegisterInterfaceAndTypeSingleton<ICadConsumer, RemoteCadConsumer>();
         // Transient, so each resolution of RemoteCadServer gives a separate server object instead
         // of a shared one.
         container.AddTransient<RemoteCadServer>();

         // Process launching, special paths and file-system access are offered through interfaces,
         // with Eltador-specific process start info.
         container.RegisterType<IProcessProvider, ProcessProvider>();
         container.RegisterType<IProcessStartInfoProvider, EltadorProcessStartInfoProvider>();

         container.RegisterType<ISpecialPaths, SpecialPaths>();
         container.RegisterType<Eltador.FileSystem.IFileSystemProvider, NativeFileSystemProvider>();

         //Threading
         container.RegisterInterfaceAndTypeSingleton<ICadDispatcher, RevitCadDispatcher>();
         container.RegisterType<ICadConnectionRestartDispatcher, CadConnectionRestartDispatcher>();

         //Revit
         container.RegisterSingleton<RevitIniObserver>();

         //LogicalLayer
         container.RegisterInterfaceAndTypeSingleton<IAdditionalRenderingAssetPaths, AdditionalRenderingAssetPaths>();
         // DocumentObserver supplies the active document and the transaction sanitizing that
         // ListenToAssetPathChanges relies on when asset paths change.
         container.RegisterSingleton<DocumentObserver>();
         container.RegisterSingleton<DocumentChangeIgnorer>();

         // One concrete class, RevitModifiableWorldTree, backs both the general
         // IModifiableWorldTree and the Revit-specific IRevitModifiableWorldTree, which adds a
         // nullable Decals cache.
         container.RegisterInterfaceAndTypeSingleton<Eltador.WorldExport.IModifiableWorldTree, RevitModifiableWorldTree>();
         container.RegisterInterfaceAndTypeSingleton<Plugin.Export.IRevitModifiableWorldTree, RevitModifiableWorldTree>();
         container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, Eltador.WorldExport.ModifiableMaterialsCollection>();

         // SoundSourceHelper caches loaded sound-source symbols per Document, so its lifetime
         // decides how long those symbols are reused before they are loaded again.
         container.RegisterSingleton<SoundSourceHelper>();

         container.RegisterSingleton<AssetPlacementContext>();

         container.RegisterSingleton<CurrentRenderingStateProvider>();
         container.RegisterSingleton<RevitBestViewSuggestion>();

         container.RegisterSingleton<RevitLiveCameraObserver>();
         // RevitCameraSync is also offered as transient further down; that registration is only
         // tried, so this singleton registration stays in effect.
         container.RegisterSingleton<RevitCameraSync>();
         container.RegisterInterfaceAndTypeSingleton<ISynchronizedEventQueue, SynchronizedEventQueue>();

         // Material editing pipeline: choosing which material data applies, storing it on Revit
         // materials, combining and updating materials, and creating native Revit materials with a
         // generic appearance.
         container.RegisterType<IMaterialSourceSelector, MaterialEditor.MaterialSourceSelector>();

         container.RegisterType<IFileLocator, FileLocator>();
         container.RegisterType<IEltadorAssetFamilyCreator, EltadorAssetFamilyCreator>();

         container.RegisterType<IEltadorFamilyPathHelper, EltadorFamilyPathHelper>();
         container.RegisterType<IRevitMaterialFactory, RevitMaterialFactory>();
         container.RegisterType<IMaterialStorage, MaterialStorage>();
         container.RegisterInterfaceAndTypeSingleton<IMaterialCombiner, MaterialCombiner>();
         container.RegisterInterfaceAndTypeSingleton<IMaterialUpdater, MaterialUpdater>();
         container.RegisterType<INativeMaterialCreator, NativeMaterialCreator>();

         //Transient wrappers
         container.AddTransient<TexturePathUpdater>();
         // ListenToAssetPathChanges does all its work in its constructor. Each resolution
         // therefore activates the ini observer again and subscribes one more handler to the asset
         // paths Changed event.
         container.AddTransient<ListenToAssetPathChanges>();
         container.AddTransient<SunAndLocationParser>();
         container.AddTransient<ModelLocationParser>();
         // The transaction executor and sanitizer are transient, so each consumer gets its own
         // instance and no state is shared between consumers through the container.
         container.AddTransient<RevitTransactionExecutor>();
         container.AddTransient<RevitTransactionSanitizer>();
         container.AddTransient<RevitGeometryParser>();
         container.AddTransient<ExportContextFactory>(); //This class passes loads of arguments. It needs a factory.
         container.AddTransient<RevitLiveCamera>();
         container.AddTransient<RevitUtils>();
         container.AddTransient<MaterialParser>();
         container.AddTransient<VideoTextureExtractor>();
         container.AddTransient<AssetFinder>();
         container.AddTransient<ViewEditor>();

         container.AddTransient<RevitViewFactory>(); //This class passes a View as an argument. It needs a factory.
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
         // Workplane, surface and linked-family placement are separate strategy classes, and each
         // is built anew when resolved.
         container.AddTransient<WorkplanePlacementStrategy>();
         container.AddTransient<SurfacePlacementStrategy>();
         container.AddTransient<LinkedFamilyPlacementStrategy>();

         container.AddTransient<RevitRenderingSessionFactory>(); //This class passes a context as an argument. It needs a factory.

         container.TryAddTransient<RevitCameraSync>();
         container.AddTransient<CameraExporter>();
         container.AddTransient<RevitAssetOperationExecutor>();

         container.AddTransient<BimElementReader>();
         container.AddTransient<RevitBimElementFactory>();

         // Sound sources get their own surface and workplane placement strategies, which are
         // transient like the asset strategies above.
         container.AddTransient<SurfaceSoundSourcePlacementStrategy>();
         container.AddTransient<WorkplaneSoundSourcePlacementStrategy>();
      }
   }
}
