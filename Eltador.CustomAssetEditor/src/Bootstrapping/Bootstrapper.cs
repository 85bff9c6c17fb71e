/*
 * Builds the custom asset editor's Unity container in two phases. RegisterTypes adds the logger
 * factory, the shared content-tooling registrations, UI plumbing and editor singletons. Initialize
 * must run afterward: it attaches the default logger, swaps in null window records on two
 * factories, then runs the shared initialization and DependencyInjector.
 */
using Eltador.AssetEditing.Gltf.Export;
using Eltador.Bootstrapping;
using Eltador.ContentTooling.Common;
using Eltador.ContentTooling.Common.Bootstrapping;
using Eltador.Core;
using Eltador.CustomAssetEditor.Editor;
using Eltador.CustomAssetEditor.Categories;
using Eltador.CustomAssetEditor.Settings;
using Eltador.Gui.Authentication;
using Eltador.Gui.Bootstrapping;
using Eltador.Gui.WindowManagement;
using Eltador.Screenshot;
using System.Windows.Threading;
using Unity;
using Unity.Lifetime;

namespace Eltador.CustomAssetEditor.Bootstrapping
{
    public static class Bootstrapper
    {
        public static void RegisterTypes(IUnityContainer container)
        {
            container.RegisterInstance<ILoggerFactory>(EltadorPlugin.CreateLoggerFactory("CustomAssetEditor"));
            container.AddNewExtension<LoggerUnityExtension>();
            Eltador.ContentTooling.Common.Bootstrapping.Bootstrapper.RegisterTypes(container);

            container.RegisterFactory<GltfWriterConfiguration>(CreateGltfWriterConfiguration);
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so RegisterTypes must
            // run on the UI thread for this dispatcher to marshal work to it.
            container.RegisterInstance<IEltadorUiDispatcher>(new EltadorUiDispatcher(Dispatcher.CurrentDispatcher));
            // This is a named registration, so consumers must resolve IWindowRecord with the name
            // "MainWindow" to get it.
            container.RegisterInstance<IWindowRecord>("MainWindow", new WpfMainWindowRecord());
            container.RegisterSingleton<ExtendedLoginDialogFactory>();
            container.RegisterSingleton<MainWindowFactory>();
            
            container.RegisterInterfaceAndTypeSingleton<ISettingsManager, SettingsManager>();
            container.RegisterInterfaceAndTypeSingleton<ISafeFrameManager, SafeFrameManager>();
            container.RegisterSingleton<CategoryProvider>();
            container.RegisterSingleton<ProjectDirectoryLockFactory>();

            container.RegisterInterfaceAndTypeSingleton<IActiveAssetProjectProvider, CustomAssetEditorActiveAssetProjectProvider>();
            container.RegisterType<IHostVersionReader, CustomAssetEditorHostVersionReader>();
        }

        /// <summary>
        /// Each configuration this factory builds strips vertex colors and LODs from glTF output.
        /// </summary>
        private static object CreateGltfWriterConfiguration(IUnityContainer container)
        {
            return new GltfWriterConfiguration() { StripVertexColors = true, StripLods = true };
        }

        public static void Initialize(IUnityContainer container)
        {
            BootstrapperUtilities.AttachDefaultLoggerToApplication(container, "Custom Asset Editor");
           
            // Resolving here creates the singletons registered in RegisterTypes, so that method
            // must run first; they then hold a NullWindowRecord before the shared initialization
            // below.
            container.Resolve<MainWindowFactory>().WindowRecord = new NullWindowRecord();
            container.Resolve<ExtendedLoginDialogFactory>().WindowRecord = new NullWindowRecord();

            Eltador.ContentTooling.Common.Bootstrapping.Bootstrapper.Initialize(container);
            DependencyInjector.Initialize(container);
        }
    }
}
