/*
 * Sets up a Unity dependency injection container for the asset editing tools, then creates
 * selected services up front. RegisterTypes must run first. It maps interfaces to implementations
 * with singleton, per-resolve or per-call lifetimes, and it uses factory delegates where
 * construction needs a computed path or a loaded library. Initialize then resolves controllers and
 * providers so their constructors run at startup. It also turns on developer rendering options and
 * hands the finished container to DependencyInjector. The nested progress window factory does
 * nothing, so renderer progress requests show no window.
 */
using System;
using System.IO;
using System.Reflection;
using Eltador.AssetEditing.AssetConversion;
using Eltador.AssetEditing.Common.FileSystem;
using Eltador.AssetEditing.Common.Gui;
using Eltador.AssetEditing.Common.Gui.Materials;
using Eltador.AssetEditing.Common.Gui.Navigation;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.Common;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.ExchangeableExport;
using Eltador.Gui.Materials.Textures;
using Eltador.Gui.Navigation;
using Eltador.Gui.Progress;
using Eltador.Gui.WindowManagement;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using Eltador.Gui.Layout;
using Eltador.Gui.Layout.Serialization;
using Eltador.Gui.Layout.StatusBar;
using Eltador.Gui.Materials.Textures.TextureSourceProvider;
using Eltador.Gui.ModelTree;
using Eltador.Gui.Navigation.Controls;
using Eltador.Gui.Navigation.KeyboardShortcuts;
using Eltador.Gui.Navigation.Navigators;
using Eltador.Gui.Rendering;
using Eltador.Gui.Viewport;
using Eltador.SbsImport;
using Eltador.Gui.Materials.Textures.OriginalFile;

namespace Eltador.AssetEditing.Common.Bootstrapping
{
  public static class Bootstrapper
  {
    public static void RegisterTypes(IUnityContainer container)
    {
      // Renderer binaries
      container.RegisterType<IRendererBinariesProvider, RendererBinariesProvider>();

      // FileSystem related
      container.RegisterInstance<ITempDirectoryDeletion>(TempDirectoryDeletion.Instance);
      container.RegisterTypeAsSingleton<IFileRecycler, FileRecycler>();

      // AssetConversion related
      container.RegisterFactory<IEltadorAssetConverter>(c =>
      {
        // The converter folder is found from the executing assembly's folder by going up five
        // levels into third_party, and GetFullPath collapses the ".." parts. For example, an
        // assembly in C:\r\a\b\c\d\e gives C:\r\third_party\eltador_asset_converter.
        string assetConverterPath = Path.GetFullPath(Path.Combine(
          Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
          @"..\..\..\..\..\third_party\eltador_asset_converter"));

        // The DependencyOverride passes this path to string dependencies of EltadorAssetConverter
        // for this resolve only. Because the factory uses a ContainerControlledLifetimeManager,
        // the path is worked out and the converter is built once, and that instance is reused.
        return c.Resolve<EltadorAssetConverter>(new ResolverOverride[] { new DependencyOverride<string>(assetConverterPath) });
      }, new ContainerControlledLifetimeManager());
      container.RegisterSingleton<AssetModelLoader>();

      // Controller
      container.RegisterSingleton<DebugViewportController>();
      container.RegisterSingleton<DebugViewportConfiguration>();

      // Material Editor related
      container.RegisterType<IMaterialEntrySelectionHandler, AssetMaterialEntrySelectionHandler>(
        new PerResolveLifetimeManager()
      );
      container.RegisterType<IMaterialEntryProvider, AssetMaterialEntryProvider>(
        new PerResolveLifetimeManager()
      );
      container.RegisterType<MaterialEditorViewModel, AssetMaterialEditorViewModel>();
      container.RegisterType<IExchangeableMaterialExporterAgent, ExchangeableMaterialExporterAgent>();
      container.RegisterType<ITextureFileAccessor, TextureFileAccessor>();
      container.RegisterTypeAsSingleton<ITextureSlotCollector, TextureSlotCollector>();
      container.RegisterTypeAsSingleton<IFallbackImageProvider, FallbackImageProvider>();
      container.RegisterType<IFileIconRetriever, FileIconRetriever>();
      container.RegisterType<IImageSourceProvider, ImageSourceProvider>();
      container.RegisterType<ITextureSlotInteractionService, TextureSlotInteractionService>();
      container.RegisterType<ITransferableTextureFileValidator, TextureSlotFileValidator>();
      container.RegisterType<IFilenameValidationInteractionService, FilenameValidationInteractionService>();
      // A single prebuilt instance with the default transformation style is registered, so every
      // consumer gets that same object.
      container.RegisterInstance(typeof(ITextureTransformationStyleProvider),
        new TextureTransformationStyleProvider(TransformationStyle.Default));
      container.RegisterType<IFileProvider, FileProvider>();
      container.RegisterType<ITexturePathProvider, RelativePathTexturePathProvider>();
      container.RegisterTypeAsSingleton<IImprintPreferenceData, ImprintPreferenceData>();

      // General
      container.RegisterTypeAsSingleton<IFileSystemProvider, FileSystemProvider>();
      container.RegisterTypeAsSingleton<ITempDirectoryDeletionQueue, TempDirectoryDeletionQueue>();
      container.RegisterTypeAsSingleton<ITempFileProvider, TempFileProvider>();
      container.RegisterTypeAsSingleton<INativeDialogService, NativeDialogService>();
      container.RegisterTypeAsSingleton<IWindowFactory, WindowFactory>();
      container.RegisterTypeAsSingleton<IWindowProvider, WindowService>();
      container.RegisterTypeAsSingleton<IWindowService, WindowService>();
      // InjectionConstructor picks the constructor that takes one string and passes this value to
      // it.
      container.RegisterTypeAsSingleton<INavigationService, AssetNavigatorService>(new InjectionConstructor("NAVIGATOR_NAME"));
      container.RegisterType<IViewportController, ViewportController>();

      // Layout Persisting related
      container.RegisterTypeAsSingleton<ILayoutPersister, LayoutPersister>();
      container.RegisterTypeAsSingleton<ILayoutWindowBarInteractionService, LayoutWindowBarInteractionService>();
      container.RegisterTypeAsSingleton<ILayoutStorageProvider, LayoutStorageProvider>();

      // Renderer related
      container.RegisterFactory<IRendererApi>(c =>
      {
        // The loader gets its string dependency from the override, and the library is then loaded
        // from the folder that IRendererBinariesProvider reports. The container-controlled
        // lifetime means the library is loaded only on the first resolve.
        var rendererApiLoader = c.Resolve<RendererApiLoader>(new ResolverOverride[] { new DependencyOverride<string>("RENDERER_API_NAME") });
        string rendererBinariesPath = c.Resolve<IRendererBinariesProvider>().PathToRendererBinaries;
        return rendererApiLoader.Load<IRendererApi>(Path.Combine(rendererBinariesPath, "RENDERER_API_LIBRARY"), null);
      }, new ContainerControlledLifetimeManager());
      // The factory method is passed as the delegate without a lifetime manager, unlike the two
      // factories above.
      container.RegisterFactory<IRendererController>(RendererControllerFactory.Create);
      container.RegisterTypeAsSingleton<ICadRenderingOptions, CadRenderingOptions>();

      // Progress related
      container.RegisterTypeAsSingleton<IRendererProgressWindowFactory, RendererProgressWindowFactory>();
    }

    /// <summary>
    /// Must be called after RegisterTypes. The resolved objects are thrown away; the calls exist so
    /// the constructors of these services run now and not on first use.
    /// </summary>
    public static void Initialize(IUnityContainer container)
    {
      // resolve or do anything that has to be done after the containers was configured
      container.Resolve<IAssetEditingNavigationController>();
      container.Resolve<AssetEditingNavigatorMenuActionProvider>();
      container.Resolve<INavigationKeyboardShortcutForwarder>();
      container.Resolve<ILayoutStorageProvider>();
      container.Resolve<IRendererController>();

      // This resolves the concrete CadRenderingOptions type, not ICadRenderingOptions, and sets
      // the developer flag on the instance it gets.
      var cadRenderingOptions = container.Resolve<CadRenderingOptions>();
      cadRenderingOptions.IsDeveloper = true;

      // Called last, once every registration and eager resolve has finished.
      DependencyInjector.Initialize(container);
    }

    /// <summary>
    /// Every member is a no-op. BlockCadAsync returns an already completed task, so callers that
    /// await it carry on at once.
    /// </summary>
    private class RendererProgressWindowFactory : IRendererProgressWindowFactory
    {
      public void BlockCad(ProgressInfo progressInfo)
      {
      }

      public System.Threading.Tasks.Task BlockCadAsync(ProgressInfo progressInfo)
      {
        return System.Threading.Tasks.Task.FromResult(0);
      }

      public void ShowProgress(ProgressInfo progressInfo)
      {
      }
    }
  }
}
