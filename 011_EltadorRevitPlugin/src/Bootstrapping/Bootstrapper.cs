/*
 * Wires the plugin's Revit-backed implementations into a Unity container, so that shared CAD
 * interfaces, observers, dispatchers and material services resolve to Revit types. Entries made
 * with RegisterSingleton keep one object for the container's lifetime, while plain RegisterType
 * entries build a new object on every resolve. Unity resolves lazily, so the order of these calls
 * matters only when the same interface is registered again; the later default registration then
 * replaces the earlier one. Concrete classes with no entry, such as the ExportContext that
 * ExportContextFactory asks for, are still built by Unity on demand, fresh each time.
 */
using Eltador.Assets;
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.Materials;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Sounds;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Views;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.WorldExport;
using Eltador.Revit.Plugin.Auralization;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.EltadorAssets;
using Eltador.Revit.Plugin.EltadorAssets.Placement;
using Eltador.Revit.Plugin.EmbeddedData;
using Eltador.Revit.Plugin.MaterialEditor;
using Eltador.Revit.Plugin.Revit;
using Eltador.Revit.Plugin.SceneManagement;
using Eltador.Revit.Plugin.UpdateLogic;
using Unity;
using Unity.Injection;

namespace Eltador.Revit.Plugin.Bootstrapping
{
    /// <summary>
    /// Extension of the Plugin used to register all our types.
    /// </summary>
    public class Bootstrapper
    {
        /// <summary>
        /// Registers all the plugin types.
        /// </summary>
        /// <param name="container">The container to extend.</param>
        public void RegisterTypes(IUnityContainer container)
        {
            container.RegisterInterfaceAndTypeSingleton<ICadDebug, RevitDebug>();
            container.RegisterInterfaceAndTypeSingleton<ICadEnvironment, RevitEnvironment>();
            container.RegisterInterfaceAndTypeSingleton<ICadConfiguration, RevitConfiguration>();
            container.RegisterInterfaceAndTypeSingleton<ICadLicense, RevitLicense>();
            container.RegisterInterfaceAndTypeSingleton<ICadAssets, RevitAssets>();
            container.RegisterInterfaceAndTypeSingleton<ICadSound, RevitSound>();
            container.RegisterInterfaceAndTypeSingleton<ICadSettings, RevitSettings>();
            container.RegisterInterfaceAndTypeSingleton<ICadUploadManagement, RevitUploadManagement>();
            container.RegisterInterfaceAndTypeSingleton<ICadFeedbackDialog, RevitFeedbackDialog>();
            container.RegisterInterfaceAndTypeSingleton<ICadAboutDialog, RevitAboutDialog>();
            container.RegisterInterfaceAndTypeSingleton<ICadRenderingSync, RevitRenderingSync>();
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
            // Registered without a lifetime, so each consumer gets its own ApplicationDirectories
            // instance.
            container.RegisterType<IApplicationDirectories, ApplicationDirectories>();
            // Every resolve of IFileSystemProvider yields a new
            // NativeFileSystemProviderWithDeletionQueue.
            container.RegisterType<IFileSystemProvider, NativeFileSystemProviderWithDeletionQueue>();
            // The InjectionConstructor selects the DeletionQueue constructor that takes a
            // NativeFileSystemProvider and an ILogger. The queue therefore receives the concrete
            // NativeFileSystemProvider, not the IFileSystemProvider mapping from the line above.
            container.RegisterInterfaceAndTypeSingleton<IDeletionQueue, DeletionQueue>(new InjectionConstructor(typeof(NativeFileSystemProvider), typeof(ILogger)));
            container.RegisterInterfaceAndTypeSingleton<IRevitApiDispatcher, RevitApiDispatcher>();
            // One shared observer, so the instance that ListenToAssetPathChanges activates with
            // the Revit version name is the same one every other consumer receives.
            container.RegisterSingleton<RevitIniObserver>();
            container.RegisterInterfaceAndTypeSingleton<IAdditionalRenderingAssetPaths, AdditionalRenderingAssetPaths>();
            // Shared, so the observer that ListenToAssetPathChanges calls on asset path changes is
            // the same one used elsewhere.
            container.RegisterSingleton<DocumentObserver>();
            container.RegisterSingleton<DocumentChangeIgnorer>();
            // The same concrete world tree is exposed under both the general interface and the
            // Revit-specific one on the next line.
            container.RegisterInterfaceAndTypeSingleton<IModifiableWorldTree, RevitModifiableWorldTree>();
            container.RegisterInterfaceAndTypeSingleton<IRevitModifiableWorldTree, RevitModifiableWorldTree>();
            container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, ModifiableMaterialsCollection>();
            container.RegisterSingleton<SoundSourceHelper>();
            // WorkplanePlacementStrategy runs each placement through this context's ExecuteAsync,
            // and a single registration gives every consumer the same context.
            container.RegisterSingleton<AssetPlacementContext>();
            container.RegisterSingleton<CurrentRenderingStateProvider>();
            container.RegisterSingleton<RevitBestViewSuggestion>();
            container.RegisterSingleton<RevitLiveCameraObserver>();
            container.RegisterSingleton<RevitCameraSync>();
            // From here on, the material services are rebuilt on each resolve, except the combiner
            // and the updater, which are singletons.
            container.RegisterType<IMaterialSourceSelector, MaterialSourceSelector>();
            container.RegisterType<IFileLocator, FileLocator>();
            container.RegisterType<IEltadorAssetFamilyCreator, EltadorAssetFamilyCreator>();
            container.RegisterType<IEltadorFamilyPathHelper, EltadorFamilyPathHelper>();
            container.RegisterType<IRevitMaterialFactory, RevitMaterialFactory>();
            container.RegisterType<IMaterialStorage, MaterialStorage>();
            container.RegisterInterfaceAndTypeSingleton<IMaterialCombiner, MaterialCombiner>();
            container.RegisterInterfaceAndTypeSingleton<IMaterialUpdater, MaterialUpdater>();
            container.RegisterType<INativeMaterialCreator, NativeMaterialCreator>();
        }
    }
}
