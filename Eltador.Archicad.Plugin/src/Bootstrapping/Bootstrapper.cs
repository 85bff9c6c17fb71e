/*
 * Registers the plugin's services in the Unity container, mapping the Eltador CAD interfaces to
 * their Archicad implementations. Most registrations go through RegisterInterfaceAndTypeSingleton.
 * A few use RegisterType, which in Unity builds a new instance on each resolve, and two concrete
 * types are registered as singletons directly. RegisterTypes has to run before anything is
 * resolved from the container, because every resolution relies on these mappings.
 */
using Eltador.Archicad.Plugin.Bim;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.Export;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Archicad.Plugin.Geometry;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Archicad.Plugin.Materials.Textures;
using Eltador.Archicad.Plugin.Rendering;
using Eltador.Archicad.Plugin.SiteLocations;
using Eltador.Archicad.Plugin.UI;
using Eltador.Archicad.Plugin.ViewManagement;
using Eltador.Archicad.Plugin.Views;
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
using Eltador.WorldExport;
using Unity;
using Unity.Injection;

namespace Eltador.Archicad.Plugin.Bootstrapping
{
    public class Bootstrapper
    {
        /// <summary>
        /// In Unity a later mapping for the same interface replaces an earlier one, so each
        /// interface here appears once; registering one of them again elsewhere would silently
        /// override it.
        /// </summary>
        public void RegisterTypes(IUnityContainer container)
        {
            // CAD Api Classes
            container.RegisterInterfaceAndTypeSingleton<ICad, ArchicadCad>();
            container.RegisterInterfaceAndTypeSingleton<ICadDebug, ArchicadDebug>();
            container.RegisterInterfaceAndTypeSingleton<ICadConfiguration, ArchicadConfiguration>();
            container.RegisterInterfaceAndTypeSingleton<ICadLicense, ArchicadLicense>();
            container.RegisterInterfaceAndTypeSingleton<ICadEnvironment, ArchicadEnvironment>();
            container.RegisterInterfaceAndTypeSingleton<ICadAssets, ArchicadAssets>();
            container.RegisterInterfaceAndTypeSingleton<ICadSound, ArchicadSound>();
            container.RegisterInterfaceAndTypeSingleton<ICadUploadManagement, ArchicadUploadManagement>();
            container.RegisterInterfaceAndTypeSingleton<ICadSettings, ArchicadSettings>();
            container.RegisterInterfaceAndTypeSingleton<ICadFeedbackDialog, ArchicadFeedbackDialog>();
            container.RegisterInterfaceAndTypeSingleton<ICadAboutDialog, ArchicadAboutDialog>();
            container.RegisterInterfaceAndTypeSingleton<ICadRenderingSync, ArchicadRenderingSync>();
            // ArchicadRenderingSync is registered under both the shared and the Archicad-specific
            // interface, so consumers can depend on either one.
            container.RegisterInterfaceAndTypeSingleton<IArchicadRenderingSync, ArchicadRenderingSync>();
            container.RegisterInterfaceAndTypeSingleton<ICadDocuments, ArchicadDocuments>();
            container.RegisterInterfaceAndTypeSingleton<ICadEmbeddedData, ArchicadEmbeddedData>();
            container.RegisterInterfaceAndTypeSingleton<ICadViews, ArchicadViews>();
            container.RegisterInterfaceAndTypeSingleton<ICadStoredRenderings, ArchicadStoredRenderings>();
            container.RegisterInterfaceAndTypeSingleton<ICadMaterials, ArchicadMaterials>();
            container.RegisterInterfaceAndTypeSingleton<ICadSiteLocations, ArchicadSiteLocations>();
            container.RegisterInterfaceAndTypeSingleton<ICadCustomObjects, ArchicadCustomObjects>();

            // UI
            container.RegisterInterfaceAndTypeSingleton<ICadDispatcher, CadDispatcher>();

            // IO
            container.RegisterInterfaceAndTypeSingleton<IApplicationDirectories, ApplicationDirectories>();

            // These concrete classes have no interface and are resolved by their own type, with
            // one instance per container.
            container.RegisterSingleton<ArchicadUiDefinition>();
            container.RegisterSingleton<CurrentRenderingStateProvider>();

            container.RegisterInterfaceAndTypeSingleton<IArchicadProjectObserver, ArchicadProjectObserver>();

            container.RegisterInterfaceAndTypeSingleton<IArchicadViewObserver, ArchicadViewObserver>();
            // RegisterType without a lifetime manager is transient in Unity, so each resolve of
            // these interfaces builds a new object.
            container.RegisterType<IArchicadViewItemManager, ArchicadViewItemManager>();
            container.RegisterType<IViewStatePreserver, ViewStatePreserver>();
            container.RegisterInterfaceAndTypeSingleton<IArchicadModifiableWorldTree, ArchicadModifiableWorldTree>();
            // This uses the same pairing as rendering sync: ArchicadModifiableWorldTree serves
            // both the shared IModifiableWorldTree and the interface that adds GenIdCache.
            container.RegisterInterfaceAndTypeSingleton<IModifiableWorldTree, ArchicadModifiableWorldTree>();
            container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, ModifiableMaterialsCollection>();
            // InjectionConstructor picks the constructor taking the concrete
            // NativeFileSystemProvider and ILogger, so DeletionQueue is not given the
            // IFileSystemProvider mapping registered on the next line.
            container.RegisterInterfaceAndTypeSingleton<IDeletionQueue, DeletionQueue>(
                new InjectionConstructor(typeof(NativeFileSystemProvider), typeof(ILogger)));
            // IFileSystemProvider resolves to the variant named with the deletion queue, while
            // DeletionQueue itself receives the plain native provider.
            container.RegisterType<IFileSystemProvider, NativeFileSystemProviderWithDeletionQueue>();
            container.RegisterType<IArchicadMaterialCollector, ArchicadMaterialCollector>();
            container.RegisterType<IBimElementReader, BimElementReader>();
            container.RegisterType<IArchicadGeometryParser, ArchicadGeometryParser>();
        }
    }
}
