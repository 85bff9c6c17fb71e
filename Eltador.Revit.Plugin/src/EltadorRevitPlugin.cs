/*
 * Revit external application whose startup runs in three stages that share one ServiceCollection.
 * The constructor registers the main window handle and logging, then binds global events.
 * OnStartup sets the language, builds the ribbon, and raises an external event aimed at itself.
 * Revit later calls Execute, which builds the container, resolves the CAD dispatcher on that
 * thread, starts the CAD consumer and activates the ribbon logic and observers. OnShutdown runs
 * only if the container exists, and the container is disposed last because the earlier shutdown
 * steps resolve services from it.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using Eltador.Async;
using Eltador.Bootstrapping;
using Eltador.Cad;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Localization;
using Eltador.Logging;
using Eltador.Revit.Plugin.DependencyInjection;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.UserInterface;
using Eltador.Revit.Plugin.Views;
using Eltador.Settings;
using Eltador.Threading;

using JetBrains.Annotations;

using Microsoft.Extensions.DependencyInjection;

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Eltador.Revit.Plugin
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class EltadorRevitPlugin : IExternalApplication, IExternalEventHandler
    {
        private ILoggerFactory _loggerFactory;
        private ILogger _logger;
        private ExternalEvent _lateStartupEvent;
        /// <summary>
        /// Created in OnStartup; each later startup failure calls CleanupAfterStartupCrash on it.
        /// </summary>
        private RibbonUi _ribbon;
        private readonly RevitGlobalEventsFilter _globalEventsFilter = new RevitGlobalEventsFilter();

        /// <summary>
        /// Stays null until late startup reaches BuildServiceProvider, and OnShutdown reads null as
        /// nothing to shut down.
        /// </summary>
        internal ServiceProvider Container { get; private set; }

        /// <summary>
        /// Set only once the constructor's setup has succeeded, because a failure there rethrows
        /// before this line.
        /// </summary>
        internal static EltadorRevitPlugin Instance { get; private set; }

        /// <summary>
        /// Collects registrations from the constructor, OnStartup and OnRealStartup; only those
        /// added before BuildServiceProvider reach Container.
        /// </summary>
        private ServiceCollection ServiceCollection { get; } = new ServiceCollection();

        public EltadorRevitPlugin()
        {
            try
            {
                ConfigureProcessMainWindow();
                ConfigureLogging();
                EltadorPluginBase.LogSystemInformation(_logger);
                EltadorPluginBase.BindToGlobalEvents(_logger, _globalEventsFilter);
            }
            catch (Exception e)
            {
                // A failure here may leave _logger unset, so the error goes to a separate boot
                // error log. If that also fails, both exceptions are written to the console. The
                // original exception is rethrown either way.
                try
                {
                    using (var logger = new BootErrorsLogger(Constants.Revit.BootErrorLogSuffix))
                    {
                        logger.LogException(e, "Error starting " + Constants.Revit.BrandName + " plugin",
                            LogLevel.Critical);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(e);
                    Console.WriteLine(ex);
                }

                throw;
            }

            Instance = this;
        }

        private void ConfigureProcessMainWindow()
        {
            var process = Process.GetCurrentProcess();
            // Refresh drops cached process information, so MainWindowHandle is read fresh.
            process.Refresh();

            ServiceCollection.RegisterInstance(new WindowHandles
            {
                ProcessMainWindowHandle = process.MainWindowHandle
            });
        }

        private void ConfigureLogging()
        {
            _loggerFactory = Log4NetLoggerFactory.CreateDefault(Constants.Revit.LogsDirectoryNameAndFilePrefix);
            ServiceCollection.RegisterInstance(_loggerFactory);

            _logger = _loggerFactory.CreateLogger<EltadorRevitPlugin>();
            ProcessPluginRegistration.RegisterPlugin("EltadorRevitPlugin", _logger);
            ServiceCollection.AddSingleton(_logger);
        }

        public Result OnStartup(UIControlledApplication application)
        {
            _globalEventsFilter.Application = application;
            ServiceCollection.RegisterInstance(application);

            // The plugin language is set before any ribbon UI is created.
            var languageSettingProvider =
                new LanguageSettingProvider(new NativeFileSystemProvider(_logger), _logger);
            var language = languageSettingProvider.GetPluginLanguage();
            LanguageManager.SetLanguage(language);

            _ribbon = new RibbonUi(application, new RevitVersionInformation(), new SpecialPaths(), _logger);

            // If building the ribbon fails, the partially built UI is cleaned up and the exception
            // propagates out of OnStartup.
            try
            {
                _ribbon.CreateUi();
            }
            catch
            {
                _ribbon.CleanupAfterStartupCrash();
                throw;
            }

            ServiceCollection.RegisterInstance(_ribbon);

            // The rest of startup is deferred: Revit calls Execute, and then OnRealStartup, when
            // it handles this event. Any request result other than Accepted makes OnStartup report
            // Failed.
            _lateStartupEvent = ExternalEvent.Create(this);
            var result = _lateStartupEvent.Raise();
            if (result is not ExternalEventRequest.Accepted)
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        [Conditional("DEBUG")]
        private void AddDebugLogging(UIControlledApplication application)
        {
            _ = new EventDebugLogger(application, _logger);
        }

        /// <summary>
        /// Runs the startup steps in a fixed order. If the CAD consumer fails to start, the ribbon
        /// is cleaned up and the method returns without throwing. A failure in the later steps
        /// cleans up the ribbon and rethrows, and Execute then logs it.
        /// </summary>
        private void OnRealStartup(UIApplication app)
        {
            _logger.LogInformation(Constants.Revit.BrandName + " plugin starting...");
            ServiceCollection.RegisterInstance(app);

            RegisterTypes();

            // Every registration must come before this call, because the built provider does not
            // see later changes to ServiceCollection.
            Container = ServiceCollection.BuildServiceProvider();

            InitializeCadDispatcherFromCorrectThread();

            _logger.LogInformation(Constants.Revit.BrandName + " plugin started.");
            EltadorPluginBase.LogVersionInformation(Container.Resolve<ICadEnvironment>(), _logger);

            // Container is already built at this point, so even when the consumer fails to start,
            // OnShutdown still runs its shutdown steps.
            var cadConsumerIsRunning = TryStartCadConsumer();
            if (!cadConsumerIsRunning)
            {
                _ribbon.CleanupAfterStartupCrash();
                return;
            }

            var ribbonLogic = Container.Resolve<RibbonLogic>();
            try
            {
                ribbonLogic.CreateLogic();
                Container.Resolve<RevitIniObserver>().Activate(app.Application.VersionName);
                // Resolved only so the instances get created; the returned objects are not kept
                // here.
                _ = Container.Resolve<ListenToAssetPathChanges>();
                Container.Resolve<RevitDocuments>().Load();
                _ = Container.Resolve<RevitCameraSync>();
            }
            catch
            {
                _ribbon.CleanupAfterStartupCrash();
                throw;
            }
        }

        private void InitializeCadDispatcherFromCorrectThread()
        {
            // Make sure the dispatcher is initialized from Revit's main (UI) thread, otherwise the dispatcher will get
            // its message pump from this thread, which can lead to various issues.
            Container.Resolve<ICadDispatcher>();
        }

        private void RegisterTypes()
        {
            var bootstrapper = new Bootstrapper();
            bootstrapper.RegisterTypes(ServiceCollection);
        }

        /// <summary>
        /// Blocks until the consumer's async startup completes. Any exception is logged as critical
        /// and turned into false.
        /// </summary>
        private bool TryStartCadConsumer()
        {
            try
            {
                var cad = Container.Resolve<ICad>();
                var cadConsumer = Container.Resolve<ICadConsumer>();
                cadConsumer.StartupAsync(cad).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Exception on plugin startup", LogLevel.Critical);
                return false;
            }
        }

        /// <summary>
        /// Returns Succeeded only if both the consumer shutdown and the container disposal succeed.
        /// A failure in either is logged rather than thrown, and the remaining steps still run.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            if (Container == null)
            {
                return Result.Succeeded;
            }

            Container.Resolve<RevitIniObserver>().Deactivate();

            var shutdownProxy = TryShutdownProxy();

            Container.Resolve<ISynchronizedEventQueue>().CompleteAdding();

            var shutdownPlugin = TryShutdownPlugin();

            if (shutdownProxy && shutdownPlugin)
            {
                return Result.Succeeded;
            }

            return Result.Failed;
        }

        private bool TryShutdownPlugin()
        {
            try
            {
                Container.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Exception on plugin shutdown", LogLevel.Error);
                return false;
            }
        }

        private bool TryShutdownProxy()
        {
            var cadConsumer = Container.Resolve<ICadConsumer>();
            try
            {
                cadConsumer.ShutdownAsync(ConsumerShutdownReason.ApplicationExited).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Shutdown of remote CAD consumer failed", LogLevel.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called when Revit handles the event raised in OnStartup. Exceptions from the late
        /// startup are logged here and are not passed back to Revit.
        /// </summary>
        void IExternalEventHandler.Execute(UIApplication app)
        {
            try
            {
                OnRealStartup(app);
            }
            catch (Exception e)
            {
                _logger.LogException(e, "Error during late startup", LogLevel.Error);
            }
        }

        string IExternalEventHandler.GetName()
        {
            return nameof(EltadorRevitPlugin);
        }
    }
}
