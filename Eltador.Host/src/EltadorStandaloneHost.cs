/*
 * Starts the standalone renderer application and keeps it running until the renderer window closes
 * or the renderer reports an error that should close it. Main builds the host and then runs it.
 * The constructor builds a Unity container and runs the bootstrapper phases RegisterTypes,
 * Initialize, Link and Load in that order. It then shows the renderer window and waits for it, and
 * hands the window's load to the view. Errors before the renderer part propagate to Main, which
 * shows a message box. Errors after it go to StartupErrorHandler. The error and window-closed
 * handlers end the application, since the default shutdown on last window close is switched off.
 */
using System;
using System.Windows;
using Eltador.Bootstrapping;
using Eltador.Gui;
using Eltador.Gui.Feedback;
using Eltador.RendererApi;
using Eltador.EltadorSettings.Localization;
using Eltador.Gui.Renderer;
using Eltador.Logging;
using Eltador.Gui.WindowsLibraryWrappers;
using Microsoft.Extensions.Logging;
using Unity;

namespace Eltador.Host
{
    public class EltadorStandaloneHost : Application
    {
        /// <summary>
        /// Holds every service of the host; built once in the constructor and used again by the
        /// close handler and by OnExit.
        /// </summary>
        private readonly IUnityContainer _container;
        /// <summary>
        /// Assigned only inside the constructor's try block, before the Closed handler that reads
        /// it is attached, so that handler never sees it unset.
        /// </summary>
        private readonly IEltadorInstance _instance;

        [STAThread]
        public static void Main()
        {
            // Loads this native library by file name before any other work, ahead of the host and
            // container being built.
            Kernel32.LoadLibrary("nvapi64.dll");
            EltadorStandaloneHost host;
            try
            {
                // Exceptions from the first part of the constructor (logging, directories, version
                // reading, bootstrapper phases) land here; later ones are handled inside the
                // constructor and do not reach this catch.
                host = new EltadorStandaloneHost();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Eltador could not start");
                return;
            }
            host.Run();
        }

        public EltadorStandaloneHost()
        {
            var loggerFactory = EltadorPlugin.CreateLoggerFactory("EltadorStandaloneHost");
            var logger = loggerFactory.CreateLogger<EltadorStandaloneHost>();
            logger.LogInformation("Eltador Standalone Host starting...");
            var appDirectories = new StandaloneApplicationDirectories();
            logger.LogInformation($"Eltador directory: {appDirectories.RootPath}");
            var productVersionReader = new ProductVersionReader(appDirectories);
            logger.LogInformation($"Eltador version: {productVersionReader.ReadVersion()}");
            _container = new UnityContainer();
            // Registered before any bootstrapper phase runs, so every type those phases resolve
            // can receive this logger factory.
            _container.RegisterInstance<ILoggerFactory>(loggerFactory);
            var bootstrapper = new StandaloneBootstrapper();
            bootstrapper.RegisterTypes(_container);
            bootstrapper.Initialize(_container);
            bootstrapper.Link(_container);
            // Resolved between Link and Load, so the renderer version is logged after linking but
            // before loading.
            var rendererVersionReader = _container.Resolve<IRendererVersionReader>();
            logger.LogInformation($"Renderer version: {rendererVersionReader.ReadVersion()}");
            bootstrapper.Load(_container);

            try
            {
                _instance = _container.Resolve<IEltadorInstance>();
                _instance.OnRendererError += EltadorInstance_OnRendererError;

                var languagesProvider = _container.Resolve<ILanguagesProvider>();
                // The locale command takes the name of the active language, which
                // StandaloneBootstrapper.Link set from the current UI culture.
                var startupParameters = new StartupParameters
                {
                    Standalone = true,
                    PreInitCommands =
                    [
                        RendererSettingsCommandHelper.ParseAsCommand("g_locale", languagesProvider.ActiveLanguage.Name)
                    ]
                };

                var rendererWindowHostManager = _container.Resolve<RendererWindowHostManager>();
                // Blocks the constructor until the show task completes, so the load check below
                // sees the window state after showing.
                rendererWindowHostManager.ShowAsync(startupParameters).Wait();

                // Reads IsLoaded through the window's own dispatcher, as WPF objects must be read
                // on their owning thread. A null ActiveWindow gives null, which is also not true,
                // so it fails the same way.
                if (rendererWindowHostManager.ActiveWindow?.Dispatcher.Invoke(() =>
                        rendererWindowHostManager.ActiveWindow.IsLoaded) != true)
                {
                    throw new Exception("Unexpected initialization error");
                }
                var eltadorView = _container.Resolve<StandaloneEltadorView>();
                eltadorView.OnRendererLoaded();

                // Only the explicit Shutdown calls in the handlers end the application from here
                // on; closing windows alone does not.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                rendererWindowHostManager.ActiveWindow.Closed += ActiveWindow_OnClosed;
            }
            catch (Exception ex)
            {
                // Set before the error handler runs, so any window it opens or closes cannot end
                // the application before the Shutdown call below.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                _container.Resolve<StartupErrorHandler>().HandleStartupException(ex);
                Shutdown();
            }
        }

        /// <summary>
        /// Ignores errors that leave the renderer open. Otherwise it queues Shutdown on the
        /// application dispatcher, with the error code cast to int as the exit code.
        /// </summary>
        private void EltadorInstance_OnRendererError(object sender, RendererErrorEventArgs args)
        {
            if (!args.ShouldCloseRenderer)
            {
                return;
            }

            Dispatcher.BeginInvoke(() => { Shutdown((int)args.ErrorState.ErrorCode); });
        }

        /// <summary>
        /// When the renderer window closes, it queues on the application dispatcher a check that
        /// may show the critical feedback dialog (with empty texts) and then shuts down.
        /// </summary>
        private void ActiveWindow_OnClosed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (_instance.ShouldShowCrashWindow())
                {
                    _container.Resolve<CriticalFeedbackWindowFactory>().ShowCriticalDialog("", "", "");
                }

                Shutdown();
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Exceptions from plug-in shutdown are swallowed so that base.OnExit always runs.
            try
            {
                EltadorPlugin.Shutdown(_container);
            }
            catch
            {
            }

            base.OnExit(e);
        }
    }
}
