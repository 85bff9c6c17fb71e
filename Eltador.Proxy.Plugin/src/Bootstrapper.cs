/*
 * Configures the Unity container for the CAD proxy plugin in phases: RegisterTypes maps interfaces
 * to proxy implementations, Load resolves services needed early and sets the taskbar identity
 * under SketchUp, and Link resolves command and observer objects so that their constructors attach
 * them to host events. Several registrations depend on the host name read from ICadEnvironment,
 * which must be resolvable while RegisterTypes runs. Most overrides call their base first, so the
 * base registrations exist before these add to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Eltador.Assets.Modification;
using Eltador.Assets.Placement;
using Eltador.Auralization;
using Eltador.Bim;
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.Cad.Assets;
using Eltador.Cad.RenderingSync;
using Eltador.Commands;
using Eltador.Common;
using Eltador.Gui;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.Commands;
using Eltador.Gui.MaterialLibrary;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.Textures;
using Eltador.Gui.Settings;
using Eltador.Gui.Threading;
using Eltador.Gui.WindowManagement;
using Eltador.Gui.WindowsLibraryWrappers;
using Eltador.License;
using Eltador.Localization;
using Eltador.Logging;
using Eltador.Materials;
using Eltador.Materials.ExchangeableImport;
using Eltador.Materials.Listing;
using Eltador.Proxy.Plugin.CustomObjects;
using Eltador.Proxy.Plugin.Gui;
using Eltador.Proxy.Plugin.Gui.Settings;
using Eltador.Gui.Settings.Visual;
using Eltador.Proxy.Plugin.Materials;
using Eltador.Renderer;
using Eltador.Screenshot;
using Eltador.ViewManagement;
using Eltador.WorldExport;
using Eltador.WorldTransfer;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;

namespace Eltador.Proxy.Plugin
{
    public class Bootstrapper : UiBootstrapper
    {
        public override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            container.RegisterType<IHostVersionReader, HostVersionReader>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorCameraSync, ProxyEltadorCameraSync>();
            container.RegisterInterfaceAndTypeSingleton<IViewExportManager, ProxyViewExportManager>();
            container.RegisterSingleton<EltadorViewIdManager>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorView, EltadorView>();
            container.RegisterInterfaceAndTypeSingleton<ILiveUpdatesState, LiveUpdatesState>();
            container.RegisterInterfaceAndTypeSingleton<IEltadorMaterialCollection, EltadorMaterialCollection>();
            container.RegisterInterfaceAndTypeSingleton<IModifiableWorldTree, ModifiableWorldTree>();
            container.RegisterInterfaceAndTypeSingleton<IRendererActiveDocumentObserver, ProxyRendererActiveDocumentObserver>();
            container.RegisterInterfaceAndTypeSingleton<IBimDataProvider, ProxyBimDataProvider>();

            // Unlike the singleton registrations around it, RegisterType without a lifetime
            // manager gives each resolve a new LiveViewport.
            container.RegisterType<ILiveViewport, LiveViewport>();
            container.RegisterInterfaceAndTypeSingleton<INativeViewCreator, ProxyNativeViewManager>();
            container.RegisterInterfaceAndTypeSingleton<INativeViewEditor, ProxyNativeViewManager>();
            container.RegisterSingleton<ViewportContextProvider>();

            container.RegisterInterfaceAndTypeSingleton<IModifiableMaterialsCollection, ModifiableMaterialsCollection>();
            // BatchRenderer is mapped as a type rather than an interface, so resolving
            // BatchRenderer yields a ProxyBatchRenderer.
            container.RegisterType<BatchRenderer, ProxyBatchRenderer>();
            container.RegisterType<IWorldInfoProvider, ProxyWorldInfoProvider>();
            container.RegisterInterfaceAndTypeSingleton<IAssetPlacementModeProvider, AssetPlacementModeProvider>();
            container.RegisterInterfaceAndTypeSingleton<IAssetPlacementModeAdapter, AssetPlacementModeAdapter>();
            container.RegisterType<IAdditionalSettingsProvider, ProxyAdditionalSettingsProvider>();
            container.RegisterSingleton<ReplaceRpcSettingObserver>();
            container.RegisterInterfaceAndTypeSingleton<IAuralizationLogic, ProxyAuralizationLogic>();
            // The CAD contract hands no debug API over (ICad has no Debug); the host's formatter is used only where one is registered.
            if (container.IsRegistered<ICadDebug>())
                container.RegisterType<IExportIdFormatter, ProxyExportIdFormatter>();

            container.RegisterInterfaceAndTypeSingleton<IExplicitMainWindowRecord, ProxyMainWindowRecord>();
            // Named registration: resolving IWindowRecord with the name MainWindow returns
            // whatever IExplicitMainWindowRecord resolves to, so both names reach the same
            // ProxyMainWindowRecord registration.
            container.RegisterFactory<IWindowRecord>("MainWindow", ci => ci.Resolve<IExplicitMainWindowRecord>(), null);

            container.RegisterInterfaceAndTypeSingleton<IExportedViewProvider, ProxyExportedViewProvider>();

            container.RegisterInterfaceAndTypeSingleton<IMaterialEditorWindowFactory, MaterialEditorWindowFactory>();

            // Material library and editor
            container.RegisterType<MaterialEditorViewModel, ProxyMaterialEditorViewModel>();
            container.RegisterType<MaterialLibraryViewModel, ProxyMaterialLibraryViewModel>();
            container.RegisterInterfaceAndTypeSingleton<IMaterialEntryProvider, ProxyMaterialEntryProvider>();
            container.RegisterInterfaceAndTypeSingleton<IMaterialEntrySelectionHandler, ProxyMaterialEntrySelectionHandler>();
            container.RegisterInterfaceAndTypeSingleton<IMaterialImporter, ProxyMaterialImporter>();
            // ProxyMaterialImporter is registered under both the general and the proxy-specific
            // importer interface.
            container.RegisterInterfaceAndTypeSingleton<IProxyMaterialImporter, ProxyMaterialImporter>();
            container.RegisterSingleton<ShowToastWhenApiBlocked>();
            container.RegisterSingleton<ShowToastWhenLiveUpdatesBlocked>();
            container.RegisterInterfaceAndTypeSingleton<ITextureTransformationStyleProvider, ProxyTextureTransformationStyleProvider>();
            container.RegisterType<IAssetModificator, ProxyAssetModificator>();
            container.RegisterSingleton<CurrentRenderingSessionProvider>();
            container.RegisterSingleton<ITextureCache, TextureCache>();

            container.RegisterType<ICustomObjectsWindowFactory, CustomObjectsWindowFactory>();
            container.RegisterInterfaceAndTypeSingleton<IViewportInformationProvider, ProxyViewportInformationProvider>();

            // Resolved during registration, so ICadEnvironment must already be registered here;
            // Unity cannot build an unregistered interface and the call throws.
            ICadEnvironment cadEnvironment = container.Resolve<ICadEnvironment>();
            // Host names are compared exactly and case-sensitively; a host not listed gets neither
            // registration.
            switch (cadEnvironment.HostName)
            {
                case "Revit":
                    container.RegisterInterfaceAndTypeSingleton<MaterialLibraryWindowFactory, RevitMaterialLibraryWindowFactory>();
                    break;
                case "ArchiCad":
                case "SketchUp":
                case "Sollavex":
                    // These hosts get a separate UI thread for Eltador windows;
                    // Dispatcher.FromThread returns null for a thread without a dispatcher, so the
                    // spawned thread must have one by the time SpawnUiThread returns.
                    Dispatcher nativeWindowingDispatcher = Dispatcher.FromThread(UiThreadFactory.SpawnUiThread("Eltador UI Thread"));
                    container.RegisterInstance<IEltadorUiDispatcher>(new EltadorUiDispatcher(nativeWindowingDispatcher));
                    break;
            }

            // SketchUp additionally gets a dialog service without Windows Forms, on top of the UI
            // thread registered above.
            if (cadEnvironment.HostName == "SketchUp")
            {
                container.RegisterInterfaceAndTypeSingleton<IInteractionService, NativeDialogServiceWithoutWinforms>();
            }
        }

        public override void Load(IUnityContainer container)
        {
            base.Load(container);

            // Resolved only for what its construction sets up; as a singleton the container keeps
            // the instance after the result is discarded.
            _ = container.Resolve<ReplaceRpcSettingObserver>();

            _ = container.Resolve<IExportedViewProvider>();
            // Runs once at load, before anything in Link uses the cache.
            container.Resolve<ITextureCache>().CleanPreviouslyLeftoverFiles();

            IHostVersionReader hostVersionReader = container.Resolve<IHostVersionReader>();
            // Gives the SketchUp main window and the console window one explicit AppUserModelID,
            // which Windows uses to group taskbar buttons.
            if (Environment.OSVersion.Version.Major >= 7 && hostVersionReader.HostName == "SketchUp")
            {
                IntPtr handle = container.Resolve<IExplicitMainWindowRecord>().Handle;
                // Fallback order: the ID already on the main window, then the process-wide ID,
                // then the host version text with spaces removed, so "Host 24" becomes "Host24".
                string appUserModelId = AppUserModel.GetId(handle) ?? AppUserModel.CurrentProcessExplicitAppUserModelID
                    ?? hostVersionReader.ReadHostVersion().Replace(" ", null);
                // The process-wide ID is set only when none exists, so an ID set earlier is kept.
                if (AppUserModel.CurrentProcessExplicitAppUserModelID == null)
                {
                    AppUserModel.CurrentProcessExplicitAppUserModelID = appUserModelId;
                }

                // Zero handles are filtered out, so a missing main window or console handle is not
                // passed to SetId.
                IEnumerable<IntPtr> windowHandles = new[]
                {
                    handle,
                    ConsoleNativeMethods.ConsoleWindowHandle
                }.Where(h => h != IntPtr.Zero);

                foreach (IntPtr windowHandle in windowHandles)
                {
                    AppUserModel.SetId(windowHandle, appUserModelId);
                }
            }
        }

        public override void Link(IUnityContainer container)
        {
            base.Link(container);

            // The toast observers are resolved only for their own host; the results are discarded,
            // so these types matter only for what their construction sets up.
            string hostName = container.Resolve<ICadEnvironment>().HostName;
            if (hostName == "Revit")
			{
				container.Resolve<ShowToastWhenApiBlocked>();
			}
			if (hostName == "ArchiCad")
			{
				container.Resolve<ShowToastWhenLiveUpdatesBlocked>();
			}

            // Each command is resolved only to be constructed: a constructor such as
            // AboutDialogCommand's subscribes to a host event, and that event's handler list keeps
            // the object alive after the result is discarded; Unity fills the Dependency
            // properties after construction.
            container.Resolve<AssetLibraryCommand>();
            container.Resolve<SoundSourcePlacementCommand>();
            container.Resolve<UploadManagementCommand>();
            container.Resolve<GeneralSettingsCommand>();
            container.Resolve<FeedbackDialogCommand>();
            container.Resolve<AboutDialogCommand>();
            container.Resolve<EltadorStoreCommand>();
            container.Resolve<StartEltadorCommand>();
            container.Resolve<ViewPanelCommand>();
            container.Resolve<FamilySelectionWindowCommand>();
            container.Resolve<TakeScreenshotIntoDocumentCommand>();
            // Unity builds these concrete classes from their constructors; each subscribes to
            // events there, and CadLicenseStateUpdater pushes its first license state immediately.
            container.Resolve<EltadorAssetManager>();
            container.Resolve<CadLicenseStateUpdater>();
            // Also resolved in Load.
            container.Resolve<IExportedViewProvider>();

            // Material commands; the selection handler after them, so that the material of an
            // open request reaches the editor that the request has opened.
            container.Resolve<MaterialLibraryCommand>();
            container.Resolve<MaterialLibraryDialogCommand>();
            container.Resolve<MaterialEditorCommand>();
            container.Resolve<MaterialEditorDialogCommand>();
            container.Resolve<IMaterialEntrySelectionHandler>();

            // Custom objects commands
            container.Resolve<CustomObjectsCommand>();
            container.Resolve<SaveNativeObjectAsExternalDocumentCommand>();
            container.Resolve<UserAreaCommand>();
        }

        /// <summary>
        /// The base is not called here; resolving CustomObjectDebugLogger attaches it to custom
        /// object selection changes.
        /// </summary>
        protected override void AddCadDebugLogging(IUnityContainer container)
        {
            container.Resolve<MaterialDebugLogger>();
            container.Resolve<CustomObjectDebugLogger>();
        }

        protected override void RegisterRendererWindowHostTypes(IUnityContainer container)
        {
            // Runs first, so RendererWindowHostDispatcher and RendererWindowHostWindowRecord are
            // read after the base has run; their values are captured when this registration is
            // made.
            base.RegisterRendererWindowHostTypes(container);

            // Property injection gives the visual settings window factory the renderer window
            // host's dispatcher and window record instead of the main ones.
            container.RegisterInterfaceAndTypeSingleton<IVisualSettingsWindowFactory, VisualSettingsWindowFactory>(
                new InjectionProperty("EltadorDispatcher", RendererWindowHostDispatcher),
                new InjectionProperty("WindowRecord", RendererWindowHostWindowRecord));
        }

    }

}
