using System;
using System.IO;
using Eltador.Bootstrapping;
using Eltador.ClickTracking;
using Eltador.ComputerStats;
using Eltador.DynamicMarshal;
using Eltador.Endpoints;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.Feedback;
using Eltador.Feedback.Client;
using Eltador.FileSystem;
using Eltador.Gui;
using Eltador.Gui.Feedback;
using Eltador.Gui.Renderer;
using Eltador.Gui.WindowManagement;
using Eltador.IO;
using Eltador.License;
using Eltador.Network;
using Eltador.Registry;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.SystemInformation;
using Eltador.UserAccounts;

namespace Eltador.Standalone.ErrorHandler
{
    public class Program
    {
        /// <summary>
        /// WPF dispatchers and windows require a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        public static Int32 Main(string[] args)
        {
            // This single logger instance is passed to every component below that takes one.
            var logger = new EmptyLogger();

            // Warning!!! We are not creating an instance of ApiContainer here. By chance, it uses API available from
            // renderer delivery. It is necessary for ApiContainer to build, but at the same time it makes ApiContainer
            // dependant on the used renderer version
            var dynamicMarshalBuilder = new DynamicMarshalBuilder("Eltador", logger);
            var applicationDirectories = new ApplicationDirectories();

            // Full path of the native renderer library; Create below binds the IEltadorApiNative
            // interface to it.
            var apiPath = Path.Combine(applicationDirectories.PathToRendererBinaries, "Eltador.dll");

// If this check errors, there is new wrong usage of ApiContainer. There will be the warning in real program
#pragma warning disable CA2000
            var nativeApi = dynamicMarshalBuilder.Create<IEltadorApiNative>(apiPath);
#pragma warning restore CA2000

            var productVersionReader = new ProductVersionReader(applicationDirectories);

            var rendererLogger = new RendererLogger(logger);
            // The real renderer instance only serves version reads through RendererVersionReader.
            // System details use DummyEltadorInstance instead.
            var eltadorInstance = new EltadorInstance(nativeApi, rendererLogger);
            // ReSharper disable once ObjectCreationAsStatement
            new LinkEltadorInstanceToDynamicLoadedLibrary(eltadorInstance, nativeApi);

            var rendererVersionReader = new RendererVersionReader(eltadorInstance);
            // The host version string therefore combines the real renderer version with the
            // product version.
            var hostVersionReader = new HostVersionReader(productVersionReader, rendererVersionReader);

            var filesystemProvider = new NativeFileSystemProvider(logger);
            var configuration = new ErrorHandlerConfiguration();

            var languagesProvider = new LanguagesProvider(filesystemProvider, applicationDirectories);
            var windowService = new WindowService(new NullWindowRecord(), new TopmostWindowManager());

            // Wraps the dispatcher of the current (STA main) thread, so UI work from the dialog
            // service, the feedback factory and the handler is marshalled to it.
            var uiDispatcher = new EltadorUiDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher);
            var dialogService = new NativeDialogService
            {
                EltadorDispatcher = uiDispatcher,
                WindowService = windowService
            };

            var interactionProvider = new InteractionProvider(dialogService);

            IRegistryProvider registryProvider = new NativeRegistryProvider();
            RegistryInquirer registryInquirer = new RegistryInquirer(registryProvider);

            IEltadorInstance eltadorApi = new DummyEltadorInstance();

            ComputerStatsInquirer computerStatsInquirer = new ComputerStatsInquirer(
                registryInquirer,
                eltadorApi,
                logger,
                new SystemInformationProvider(logger));

            var projectSettings = new XmlProjectSettings(filesystemProvider, logger);
            // Loaded before the delegate below captures it, so everything built from these
            // settings, including the proxy provider, sees the loaded values.
            projectSettings.Load();
#pragma warning disable CA2000
            var license = new DummyLicense();
#pragma warning restore CA2000

            var eltadorLogFileCollector =
                new EltadorLogFileCollector(filesystemProvider, CompanyDirectoryProvider.Instance, logger);

            // The delegate runs only when the factory asks for a view model. Each time it runs, it
            // builds new network, fingerprint and language objects while reusing the shared
            // objects captured from Main.
            var criticalFeedbackWindowFactory = new CriticalFeedbackWindowFactory(() =>
            {
                var webProxyProvider = new WebProxyProvider(projectSettings);
                var feedbackSettingsSerializer = new SettingsSerializer(logger);
                var fingerprintProvider = new FingerprintProvider(registryProvider, logger);
                var httpOptions = FeedbackWebServiceOptions.UseFeedbackEndpoint(new WebServicesEndpoints());
                var httpProvider = new HttpProvider(webProxyProvider);
                var feedbackClient = new FeedbackClient(httpProvider, httpOptions);
                // The view model gets an authentication manager that reports no account and a null
                // token.
                var chaosAuthenticationManager = new DummyChaosAuthenticationManager();
                // This is a second LanguagesProvider: this one goes to the view model, while
                // languagesProvider from Main goes to AboutDataProvider.
                var languageProvider = new LanguagesProvider(filesystemProvider, applicationDirectories);

                var datasetProvider = new FeedbackSettingsDataProvider(feedbackSettingsSerializer, null);

                return new FeedbackViewModel(
                    projectSettings,
                    license,
                    logger,
                    computerStatsInquirer,
                    productVersionReader,
                    rendererVersionReader,
                    hostVersionReader,
                    new ILogFileCollector[] { eltadorLogFileCollector },
                    new SmartLogFileFilter(),
                    filesystemProvider,
                    feedbackClient,
                    datasetProvider,
                    new AboutDataProvider(productVersionReader, rendererVersionReader, languagesProvider),
                    fingerprintProvider,
                    languageProvider,
                    chaosAuthenticationManager);
            })
            {
                EltadorDispatcher = uiDispatcher,
                WindowRecord = new NullWindowRecord()
            };

            var eltadorErrorHandler = new EltadorErrorHandler(
                computerStatsInquirer,
                windowService,
                configuration,
                criticalFeedbackWindowFactory,
                logger
            ){
                InteractionProvider = interactionProvider,
                UiDispatcher = uiDispatcher,
                WaitForFeedback = true
            };

            // At least three arguments are required. Fewer throws IndexOutOfRangeException, and a
            // non-numeric value makes int.Parse throw FormatException; neither is caught here. For
            // example, "2" becomes the enum value 2; the cast does not check that it is a defined
            // member.
            var errorStateType = (ErrorStateType)int.Parse(args[0]);
            var requestedGpuMode = (GpuMode)int.Parse(args[1]);
            // The GPU name is passed on exactly as given.
            var requestedGpuName = args[2];

            var shouldClose = eltadorErrorHandler.ShouldCloseAfterRendererError(errorStateType, requestedGpuMode, requestedGpuName);
            // A handler result of true gives exit code 1; false gives 0.
            return shouldClose ? 1 : 0;
        }
    }
}
