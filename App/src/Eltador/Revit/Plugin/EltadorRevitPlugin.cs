/*
 * Revit external application that sets up a logger and an empty Unity container when constructed.
 * Configure adds a run suffix to the ribbon labels and registers the command factory. OnStartup
 * checks the per-user configuration file, picks version-specific services, lets PluginModule
 * register its types, and then checks and resets the last-shutdown flag. OnShutdown stops the sync
 * and watcher services, marks the shutdown as clean and drops the container. The flag in
 * IDocumentService links the two: startup sets it to false and saves it, and shutdown sets it to
 * true.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using App;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Eltador.Revit.Plugin.Host;
using Microsoft.Practices.Unity;

namespace Eltador.Revit.Plugin
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    public class EltadorRevitPlugin : IReloadableExternalApplication, IExternalApplication
    {
        #region static members

        /// <summary>
        /// Set by the constructor, so the most recently constructed plugin replaces any earlier
        /// one. PluginRootPath reads through it.
        /// </summary>
        private static EltadorRevitPlugin _instance;

        public static EltadorRevitPlugin Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        #endregion

        #region private members

        private readonly ILogger2 _logger;
        /// <summary>
        /// Zero until Configure sets it. ConfigureLogger skips host logging setup for values above
        /// 1, and OnShutdown shuts host logging down only when it is 0.
        /// </summary>
        private int _numberOfRun;

        #endregion

        #region constructor

        /// <summary>
        /// Saves plugin instance and sets the logger factory.
        /// </summary>
        public EltadorRevitPlugin()
        {
            Instance = this;

            // The factory must be set before GetLogger runs; otherwise GetLogger returns the
            // default value and _logger keeps it.
            LoggerProvider.LoggerFactory = PluginHost.CreateLoggerFactory(EmbeddedStrings.GetString(2454));
            _logger = LoggerProvider.GetLogger<EltadorRevitPlugin>();

            PluginHost.RegisterExceptionHandler(Logger);

            // Starts empty; Configure and OnStartup add registrations to it.
            Container = new Microsoft.Practices.Unity.UnityContainer();
        }

        #endregion

        public Microsoft.Practices.Unity.IUnityContainer Container { get; private set; }

        private ILogger2 Logger { get { return _logger; } }

        /// <summary>
        /// These properties resolve from the container on every access, and they need Container to
        /// be non-null, which stops being true once OnShutdown runs.
        /// </summary>
        internal IExportService2 ExportService { get { return Container.Resolve<IExportService2>(); } }

        internal SettingsViewModel SettingsViewModel { get { return Container.Resolve<SettingsViewModel>(); } }

        internal MaterialSource CommandService { get { return Container.Resolve<MaterialSource>(); } }

        /// <summary>
        /// Static, but it goes through Instance, so it needs a constructed plugin whose container
        /// can resolve CacheSettings.
        /// </summary>
        public static string PluginRootPath { get { return Instance.Container.Resolve<CacheSettings>().RootPath; } }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are left out unless
        /// LOG_EXPORT_CONTEXT is defined where they are compiled.
        /// </summary>
        [System.Diagnostics.Conditional("LOG_EXPORT_CONTEXT")]
        void EnableExportContextLogging()
        {
            LogFactoryAdapter.GetLogger<MeshExporter2>(LoggerProvider.LoggerFactory).SetLevel(LogLevel.Trace);
        }

        /// <summary>
        /// Configures the plugin.
        /// </summary>
        public void Configure(int numberOfRun, ICommandFactory commandFactory)
        {
            // The suffix is appended to static labels with +=, so calling Configure twice appends
            // it twice.
            var runSuffix = string.Format(EmbeddedStrings.GetString(340), numberOfRun);

            RibbonLoader.TabName += runSuffix;
            RibbonPluginBase.LookupText += runSuffix;
            _numberOfRun = numberOfRun;
            Container.RegisterInstance(commandFactory);
        }

        #region private methods

        /// <summary>
        /// Initializes the plugin.
        /// </summary>
        public Autodesk.Revit.UI.Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // Refresh discards the Process object's cached data, so the handle and title read
                // next are current.
                var process = Process.GetCurrentProcess();
                process.Refresh();
                var mainWindowHandle = process.MainWindowHandle;
                var mainWindowTitle = process.MainWindowTitle;

                // Reads _numberOfRun, so the run number only affects logging setup if Configure
                // ran before OnStartup.
                ConfigureLogger();

                Logger.LogInfo(EmbeddedStrings.GetString(353));

                var manifestLocator = new AssemblyHelper();
                Logger.LogInfo(string.Format(EmbeddedStrings.GetString(402), manifestLocator.RootPath));

                var versionProvider = new RibbonBuilder(new RevitVersionResolver(application), manifestLocator);
                Logger.LogInfo(string.Format(EmbeddedStrings.GetString(447), versionProvider.GetVersion()));
                Logger.LogInfo(string.Format(EmbeddedStrings.GetString(488), versionProvider.GetProductName()));

                Logger.LogInfo(string.Format(EmbeddedStrings.GetString(525), mainWindowTitle));

                // An unreadable configuration returns Failed before any service is registered and
                // before the shutdown flag is touched.
                var fullFile = ValidateConfiguration();

                if (!fullFile)
                    return Autodesk.Revit.UI.Result.Failed;

                var containerBuilder = new PluginModule();

                Container.RegisterInstance(application);
                // MainWindowHandle is an IntPtr, so any later resolve of IntPtr from the container
                // yields this handle.
                Container.RegisterInstance(mainWindowHandle);

                RegisterSpecializedPluginServices(application);

                //register custom types to be resolved by unity.
                containerBuilder.RegisterTypes(Container);

                containerBuilder.RegisterMethodHandlers(Container);

                containerBuilder.Link(Container);

                containerBuilder.RegisterExportManager(Container);

                // Runs last, after all registrations. It needs IDocumentService to be resolvable,
                // and it resets the flag only when startup got this far.
                LastShutdownStatusCheck();

                return Autodesk.Revit.UI.Result.Succeeded;
            }
            catch (Exception e)
            {
                // If disabling the panels, logging or showing the form throws, the original and
                // the secondary exceptions are rethrown together in an AggregateException.
                try
                {
                    RibbonLoader.DisableRibbonPanels(application);

                    Logger.LogException(e, EmbeddedStrings.GetString(558), LogLevel.Fatal);

                    // Resolves ShellPresenter from the container; if that fails because startup
                    // stopped before registration, control moves to the AggregateException path.
                    BuildFeedbackForm(e);
                    
                    return Autodesk.Revit.UI.Result.Failed;
                }
                catch (Exception exception)
                {
                    throw new AggregateException(EmbeddedStrings.GetString(613), new[]{e, exception});
                }
            }
        }

        private void RegisterSpecializedPluginServices(UIControlledApplication application)
        {
            // The version string is compared with five embedded values. Each branch sets every
            // ViewRegistry service, and the branches differ only in which implementation they
            // pick. A version that matches none leaves ViewRegistry as it was.
            var revitVersion = application.ControlledApplication.VersionNumber;

            if (revitVersion == EmbeddedStrings.GetString(743))
            {
                ViewRegistry.Assets = new AssetServices2015();
                ViewRegistry.Faces = new FaceServices2015();
                ViewRegistry.Planes = new PlaneServices();
                ViewRegistry.Views = new ViewServices();
                ViewRegistry.Parameters = new ParameterServices2015();
                ViewRegistry.ProjectLocations = new ProjectLocationServices();
            }
            else if (revitVersion == EmbeddedStrings.GetString(752))
            {
                ViewRegistry.Assets = new AssetServices2015();
                ViewRegistry.Faces = new FaceServices2016();
                ViewRegistry.Planes = new PlaneServices();
                ViewRegistry.Views = new ViewServices();
                ViewRegistry.Parameters = new ParameterServices2016();
                ViewRegistry.ProjectLocations = new ProjectLocationServices();
            }
            else if (revitVersion == EmbeddedStrings.GetString(761))
            {
                ViewRegistry.Assets = new AssetServices2015();
                ViewRegistry.Faces = new FaceServices2016();
                ViewRegistry.Planes = new PlaneServices2017();
                ViewRegistry.Views = new ViewServices2017();
                ViewRegistry.Parameters = new ParameterServices2016();
                ViewRegistry.ProjectLocations = new ProjectLocationServices();
            }
            else if (revitVersion == EmbeddedStrings.GetString(770))
            {
                ViewRegistry.Assets = new AssetServices2018();
                ViewRegistry.Faces = new FaceServices2016();
                ViewRegistry.Planes = new PlaneServices2017();
                ViewRegistry.Views = new ViewServices2017();
                ViewRegistry.Parameters = new ParameterServices2016();
                ViewRegistry.ProjectLocations = new ProjectLocationServices2018();
            }
            else if (revitVersion == EmbeddedStrings.GetString(779))
            {
                ViewRegistry.Assets = new AssetServices2018();
                ViewRegistry.Faces = new FaceServices2016();
                ViewRegistry.Planes = new PlaneServices2017();
                ViewRegistry.Views = new ViewServices2017();
                ViewRegistry.Parameters = new ParameterServices2016();
                ViewRegistry.ProjectLocations = new ProjectLocationServices2018();
            }

            // Only the asset service goes into the container. The other services are reached
            // through the static ViewRegistry.
            if (ViewRegistry.Assets != null)
                Container.RegisterInstance(ViewRegistry.Assets);
        }

        /// <summary>
        /// Plugins shutdown routine.
        /// </summary>
        /// <param name="application">The UIControlledAplication to be used.</param>
        /// <returns>The result of the closing process.</returns>
        public Autodesk.Revit.UI.Result OnShutdown(UIControlledApplication application)
        {
            Logger.LogInfo(EmbeddedStrings.GetString(788));

            // If this step or the next one throws, the clean-shutdown flag below is never saved,
            // and the next startup logs an ungraceful shutdown.
            Container.Resolve<EltadorSync>().Unsubscribe();
            Container.Resolve<FamilyFolderWatcher>().StopWatching();

            var settings = Container.Resolve<IDocumentService>();
            // LastShutdownStatusCheck reads this value at the next startup.
            settings.LastShutdownSuccessful = true;
            settings.Save();

            PluginHost.Unsubscribe(Container);
            if(_numberOfRun == 0)
            {
                PluginHost.ShutdownLogging();
            }
            // From here on the container-backed properties and PluginRootPath can no longer
            // resolve services.
            Container = null;
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        private void ConfigureLogger()
        {
            // Runs 0 and 1 configure host logging; run 2 and later skip it.
            if(_numberOfRun > 1) return;

            PluginHost.ConfigureLogging();
        }

        /// <summary>
        /// Checks that the plugin configuration file can be opened; a corrupted one is copied aside and deleted.
        /// </summary>
        /// <returns>True if the configuration file could be opened.</returns>
        public bool ValidateConfiguration()
        {
            try
            {
                // Loads the per-user roaming and local configuration. Only ConfigurationException
                // is caught here; any other exception reaches the catch in OnStartup.
                var fullFile = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal);
                Logger.LogInfo(EmbeddedStrings.GetString(841) + fullFile.FilePath);

                return true;
            }
            catch (System.Configuration.ConfigurationException exception)
            {
            // Backup name: the file name without its extension, then the hash of the current UTC
            // time, then an embedded suffix, all in the same directory. For user.config with a
            // hash of 12345, the name is user12345 followed by the suffix.
            var filename = exception.Filename;
            var directory = Path.GetDirectoryName(filename);
            string target = Path.Combine(directory,
            Path.GetFileNameWithoutExtension(filename) + DateTime.UtcNow.GetHashCode() + EmbeddedStrings.GetString(880));

            var message = EmbeddedStrings.GetString(895);

            string renameResult;
            var deletionResult = string.Empty;

            try
            {
                File.Copy(filename, target);
                renameResult = EmbeddedStrings.GetString(1253) + target;
            }
            catch (Exception)
            {
                renameResult = EmbeddedStrings.GetString(1403);
            }

            // The delete runs even when the copy failed, so the broken file can be removed without
            // a backup. Each failure only adds text to the dialog.
            try
            {
                File.Delete(filename);
            }
            catch (Exception)
            {
                deletionResult = EmbeddedStrings.GetString(1484) +
                                 filename + EmbeddedStrings.GetString(1553);
            }

            TaskDialog errorLogMessage = new TaskDialog(EmbeddedStrings.GetString(1666))
            {
                MainContent = message + renameResult + deletionResult,
                MainIcon = TaskDialogIcon.TaskDialogIconWarning
            };
            // The warning collects the message and any copy or delete failure texts. Returning
            // false then makes OnStartup return Failed.
            errorLogMessage.Show();

            return false;
          }
        }

        /// <summary>
        /// Read shutdown process from config to check for ungraceful shutdown.
        /// </summary>
        private void LastShutdownStatusCheck()
        {
            var settings = Container.Resolve<IDocumentService>();

            // The flag is set again on a clean shutdown;
            // if it is still false, the last shutdown was ungraceful.
            if (!settings.LastShutdownSuccessful)
            {
                Logger.LogError(EmbeddedStrings.GetString(1709));
            }
            // The flag is cleared right away and stays false until OnShutdown sets it, so a crash
            // leaves it false for the next startup to detect.
            settings.LastShutdownSuccessful = false;
            settings.Save();
        }

        /// <summary>
        /// Builds the feedback form / help window.
        /// </summary>
        /// <param name="exception">The exception to show. For known failures the content
        /// is extended with the reason and suggestions.</param>
        private void BuildFeedbackForm(Exception exception)
        {
            // Unknown failures show only this base text. Known ones add the reason when it is
            // non-empty, then a header and each suggestion with its prefix; an IOException adds
            // five suggestions.
            var exceptionText = EmbeddedStrings.GetString(1786);
            var tmpService = new ExceptionDetails(exception);

            if (tmpService.IsKnownFailure)
            {
                if (tmpService.Reason.Length > 0)
                {
                    exceptionText += EmbeddedStrings.GetString(2276) + tmpService.Reason;
                }

                if (tmpService.Suggestions.Count > 0)
                {
                    exceptionText += EmbeddedStrings.GetString(2353);
                    foreach (var message in tmpService.Suggestions)
                    {
                        exceptionText += EmbeddedStrings.GetString(2402) + message;
                    }
                }

            }
            // ShowDialog blocks, so OnStartup returns Failed only after the user closes the
            // feedback window.
            var tmpWnd = (Window)Commands.CreateFeedbackWindow(Container.Resolve<ShellPresenter>(), "", exceptionText, EmbeddedStrings.GetString(2411), "");
            tmpWnd.ShowDialog();
        }
        #endregion
    }
}
