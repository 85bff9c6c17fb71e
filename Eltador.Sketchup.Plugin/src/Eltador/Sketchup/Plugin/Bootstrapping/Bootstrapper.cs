/*
 * Registers the SketchUp plug-in's services in a Unity container so that the CAD-facing
 * interfaces, the renderer connection, the export parsers and the file-system helpers can be
 * resolved together. Most entries go through RegisterInterfaceAndTypeSingleton. Plain RegisterType
 * entries get Unity's default transient lifetime, so each resolve builds a new object, while
 * RegisterSingleton entries share one instance per container. RegisterTypes must run before
 * anything is resolved. Order inside it does not matter for the texture-extractor factory, because
 * that factory reads ISketchup only when it is invoked.
 */
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Cad.Remote;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.SiteLocations;
using Eltador.Cad.Sounds;
using Eltador.Cad.Views;
using Eltador.Execution;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Sketchup.Plugin.Export;
using Eltador.Sketchup.Plugin.Observers;
using Eltador.Sketchup.Plugin.SceneManagement;
using Eltador.Sketchup.Plugin.Tools;
using Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;
using Eltador.Sketchup.SketchupApi.RubyImpl.UI;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.UI;
using Eltador.WorldExport;
using Unity;
using Unity.Injection;

namespace Eltador.Sketchup.Plugin.Bootstrapping
{
	public class Bootstrapper
	{
		public void RegisterTypes(IUnityContainer container)
		{
			container.RegisterInterfaceAndTypeSingleton<IUiFactory, UiFactory>();
			container.RegisterInterfaceAndTypeSingleton<ISketchupFactory, SketchupFactory>();
			container.RegisterInterfaceAndTypeSingleton<SketchupApi.Sketchup.ISketchup, SketchupApi.RubyImpl.Sketchup.Sketchup>();

			container.RegisterInterfaceAndTypeSingleton<ICad, SketchupCad>();
			container.RegisterInterfaceAndTypeSingleton<ICadDebug, SketchupDebug>();
			container.RegisterInterfaceAndTypeSingleton<ICadConfiguration, SketchupConfiguration>();
			container.RegisterInterfaceAndTypeSingleton<ICadLicense, SketchupLicense>();
			container.RegisterInterfaceAndTypeSingleton<ICadEnvironment, SketchupEnvironment>();
			container.RegisterInterfaceAndTypeSingleton<ICadAssets, SketchupAssets>();
			container.RegisterInterfaceAndTypeSingleton<ICadSound, SketchupSound>();
			container.RegisterInterfaceAndTypeSingleton<ICadUploadManagement, SketchupUploadManagement>();
			container.RegisterInterfaceAndTypeSingleton<ICadSettings, SketchupSettings>();
			container.RegisterInterfaceAndTypeSingleton<ICadFeedbackDialog, SketchupFeedbackDialog>();
			container.RegisterInterfaceAndTypeSingleton<ICadAboutDialog, SketchupAboutDialog>();
			container.RegisterInterfaceAndTypeSingleton<ICadRenderingSync, SketchupRenderingSync>();
			container.RegisterInterfaceAndTypeSingleton<ICadDocuments, SketchupDocuments>();
			// SketchupDocuments is registered under both ICadDocuments and ISketchupDocuments, and
			// SketchupViews gets the same pairing below, so generic CAD code and SketchUp-specific
			// code both reach the same class.
			container.RegisterInterfaceAndTypeSingleton<ISketchupDocuments, SketchupDocuments>();
			container.RegisterInterfaceAndTypeSingleton<ICadEmbeddedData, SketchupEmbeddedData>();
			container.RegisterInterfaceAndTypeSingleton<ICadViews, SketchupViews>();
			container.RegisterInterfaceAndTypeSingleton<ISketchupViews, SketchupViews>();
			container.RegisterInterfaceAndTypeSingleton<ICadStoredRenderings, SketchupStoredRenderings>();
			container.RegisterInterfaceAndTypeSingleton<ICadMaterials, SketchupMaterials>();
			container.RegisterInterfaceAndTypeSingleton<ICadSiteLocations, SketchupSiteLocations>();
			container.RegisterInterfaceAndTypeSingleton<ICadCustomObjects, SketchupCustomObjects>();
			container.RegisterInterfaceAndTypeSingleton<ICadDispatcher, CadDispatcher>();

			// The CAD side of the remote chain: the plug-in's start hands the ICad to this consumer, which starts the renderer process.
			container.RegisterInterfaceAndTypeSingleton<ICadConsumer, RemoteCadConsumer>();
			// These process and restart helpers use RegisterType without a lifetime, so every
			// consumer that asks for one gets a fresh instance.
			container.RegisterType<IProcessProvider, ProcessProvider>();
			container.RegisterType<IProcessStartInfoProvider, EltadorProcessStartInfoProvider>();
			container.RegisterType<ICadConnectionRestartDispatcher, CadConnectionRestartDispatcher>();

			//ModifiableWorldTree and ModifiableMaterialsCollection use SharedExporterEnvironment internally and have to be singletons also that this can be injected in SketchupMaterialParser
			container.RegisterInterfaceAndTypeSingleton<IModifiableWorldTree, ModifiableWorldTree>();
			container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, ModifiableMaterialsCollection>();

			container.RegisterType<ISketchupViewParser, SketchupViewParser>();
			container.RegisterType<ISketchupShadowInfoParser, SketchupShadowInfoParser>();
			container.RegisterType<ISketchupMaterialParser, SketchupMaterialParser>();
			container.RegisterType<ISketchupMaterialUpdater, SketchupMaterialUpdater>();
			container.RegisterType<IAlphaMaskDetector, AlphaMaskDetector>();
			
			// Registered by concrete class rather than by interface, so dependents must ask for
			// SketchupTextureCache itself; Unity hands all of them the same instance.
			container.RegisterSingleton<SketchupTextureCache>();
			container.RegisterInterfaceAndTypeSingleton<IEditTransformCache, EditTransformCache>();
			
			container.RegisterType<ISketchupExportIdGenerator, SketchupExportIdGenerator>();
			container.RegisterType<IEltadorAssetManager, EltadorAssetManager>();

			//this provider always saves its data into the app data, even when there is only an exporter environment active, so it must be shared in the entire process
			container.RegisterSingleton<CurrentRenderingStateProvider>();

			container.RegisterType<ISketchupCustomObjectToolConnector, SketchupCustomObjects>();
			container.RegisterType<ISketchupNativeModelLoader, SketchupNativeModelLoader>();
			container.RegisterType<ICustomObjectStrategyFactory, CustomObjectStrategyFactory>();

			container.RegisterType<IApplicationDirectories, ApplicationDirectories>();

			// The InjectionConstructor pins DeletionQueue to the constructor taking the concrete
			// NativeFileSystemProvider and ILogger. It therefore does not receive whatever
			// IFileSystemProvider resolves to, which the next registration maps to
			// NativeFileSystemProviderWithDeletionQueue.
			container.RegisterInterfaceAndTypeSingleton<IDeletionQueue, DeletionQueue>(
				new InjectionConstructor(new object[] {typeof(NativeFileSystemProvider), typeof(ILogger)}));
			container.RegisterType<IFileSystemProvider, NativeFileSystemProviderWithDeletionQueue>();
			container.RegisterType<ICompanyDirectoryProvider, CompanyDirectoryProvider>();

			container.RegisterSingleton<RenderInstancesObserver>();

			// The factory runs when ISketchupTextureExtractor is resolved and picks the extractor
			// from the host's VersionNumber: 1800000000 or more selects ImageRepTextureExtractor,
			// while 1799999999 falls through to TempFileTextureExtractor.
			container.RegisterFactory<ISketchupTextureExtractor>(c => {
				if (c.Resolve<ISketchup>().VersionNumber >= 1800000000)
				{
					// sketchup 2018 or newer
					return c.Resolve<ImageRepTextureExtractor>();
				}

				// Both extractors are resolved as concrete classes with no registration of their
				// own; Unity builds them directly and fills their constructor arguments from this
				// container.
				return c.Resolve<TempFileTextureExtractor>();
			});
		}
	}
}
