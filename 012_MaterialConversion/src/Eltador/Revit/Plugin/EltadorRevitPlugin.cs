namespace Eltador.Revit.Plugin
{
    #region Namespace Imports

    using System;
    using System.Threading.Tasks;

    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.UI;

    using MaterialConversion;

    using Unity;

    #endregion
    /// <summary>
    /// Manual transaction and regeneration modes mean Revit opens no transaction for this
    /// application; any model change it makes has to start its own.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    [JournalingAttribute(JournalingMode.NoCommandData)]
    public class EltadorRevitPlugin : IExternalApplication, IExternalEventHandler
    {
        #region Private Members

        /// <summary>
        /// Created by reflection in the constructor so logging exists before OnStartup runs.
        /// </summary>
        private HostBootstrapper _loggerBootstrapper;
        private readonly UnityContainer _container = new UnityContainer();
        private ExternalEvent _postApplicationEvent;
        private Logger _logger;

        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor of class, namely doing all that is needed to instantiate this class, for example the registration
        ///     of the host process and the creation of the logger, which have to happen before ExternalApplication
        ///     OnStartup is called.
        /// </summary>
        public EltadorRevitPlugin()
        {
            // The order matters: the process window is registered first, the bootstrapper is
            // created next, and logger instances are registered last because they read the
            // bootstrapper's LoggerFactory.
            RegisterRevitProcess();
            CreateLoggerBootstrapper();
            RegisterLoggerRelatedInstances();
        }

        #endregion

        #region Public Properties

        internal UnityContainer Container => _container;

        #endregion

        #region Private Methods

        private void RegisterRevitProcess()
        {
            // Refresh discards cached process data so MainWindowHandle is read fresh rather than
            // from an earlier snapshot.
            var process = System.Diagnostics.Process.GetCurrentProcess();
            process.Refresh();

            _container
                .RegisterInstance(
                    new ProcessWindowInfo
                    {
                        ProcessMainWindowHandle = process.MainWindowHandle,
                    });
        }

        private void CreateLoggerBootstrapper()
        {
            // The bootstrapper type is looked up by name at run time, so renaming or moving
            // LoggerBootstrapperRevit makes GetType return null and the constructor fails.
            var type = AppDomain.CurrentDomain
                .Load("Eltador.Revit.Plugin")
                .GetType("Eltador.Revit.Plugin.LoggerBootstrapperRevit");

            // The plugin name is passed as the single constructor argument; the type must have a
            // constructor that accepts one string.
            _loggerBootstrapper = (HostBootstrapper)Activator.CreateInstance(type, nameof(EltadorRevitPlugin));
        }

        private void RegisterLoggerRelatedInstances()
        {
            _container.AddNewExtension<Diagnostic>();
            _container.RegisterInstance(_loggerBootstrapper.LoggerFactory);
            _logger = _loggerBootstrapper.LoggerFactory.GetLogger(nameof(EltadorRevitPlugin));
        }

        #endregion

        #region IExternalApplication Methods

        /// <summary>
        ///     The OnStartup method is called by Revit when Revit starts, after the database is opened or a new database is
        ///     created. An object that implements IExternalApplication must have a no argument constructor.
        /// </summary>
        /// <remarks>
        ///     Note that for Revit to find an external application assembly, the full name of an Autodesk.Revit.UI.
        ///     IExternalApplication-derived type exported in that assembly must be listed in the [Full name of the add-in
        ///     manifest file].
        /// </remarks>
        /// <param name="application">
        ///     UIControlledApplication object to which the external application is connected. We can use this
        ///     object to access many properties and methods within Autodesk Revit, like access to ribbon, create Tabs within
        ///     ribbon, create panels within ribbon and also create push buttons within panels and can also associate any event on
        ///     the push buttons etc....
        /// </param>
        /// <returns>
        ///     Indicates if the external application completes its work successfully. Return Result.Failed if the external
        ///     application encounters an error during the course of its execution.
        /// </returns>
        public Result OnStartup(UIControlledApplication application)
        {
            _container.RegisterInstance(application);

            // OnStartup only queues the rest of the start-up; the real work runs later in Execute,
            // where a full UIApplication is available.
            _postApplicationEvent = ExternalEvent.Create(this);
            // If Revit does not accept the request, the post-start-up work never runs and start-up
            // is reported as failed.
            if (_postApplicationEvent.Raise() != ExternalEventRequest.Accepted)
            {
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        #endregion

        #region IExternalEventHandler Methods

        /// <summary>
        ///     Post application startup.
        /// </summary>
        /// <param name="application">
        ///     UIApplication object to which the external application is connected. We can use this object to
        ///     access many properties and methods within Autodesk Revit.
        /// </param>
        void IExternalEventHandler.Execute(UIApplication application)
        {
            PostApplicationStartup(application);
        }

        /// <summary>
        ///     String description of this External Event.
        /// </summary>
        /// <returns>
        ///     Internal String identifier of this External Event. This identifier appears in Journal files, and in the Failure and
        ///     Crash Event History.
        /// </returns>
        string IExternalEventHandler.GetName()
        {
            return nameof(EltadorRevitPlugin);
        }

        private void PostApplicationStartup(UIApplication application)
        {
            // Registering this instance is what lets types resolved later depend on UIApplication.
            _container.RegisterInstance(application);

            // Handlers are chosen before anything is resolved, so types that take the asset set
            // receive the version-specific instance.
            OverrideStaticInstance(application.Application.VersionNumber);

            RegisterViewModelInfo();

            RegisterFramePropertyData();

            // If logger initialisation fails, the ribbon, folder watcher and host are never
            // started, yet start-up is not reported as failed.
            if (!InitializeLogger())
            {
                return;
            }

            var ribbonBuilder = _container.Resolve<RibbonBuilder>();
            ribbonBuilder.CreateRibbon();

            var folderWatcher = _container.Resolve<FolderWatcher>();
            // The watcher is started with VersionName, while handler selection uses VersionNumber.
            folderWatcher.Start(application.Application.VersionName);

            var applicationStartup = _container.Resolve<ApplicationStartup>();

            var taskScheduler = _container.Resolve<ITaskScheduler>();

            // LoadPatches is handed to the scheduler and not awaited, so Execute returns before
            // the host has finished running.
            taskScheduler.ExecuteAsync(LoadPatches);
        }

        private void RegisterViewModelInfo()
        {
            var containerRegistrar = new ContainerRegistrar();
            containerRegistrar.RegisterTypes(_container);
        }

        private void RegisterFramePropertyData()
        {
            var taskScheduler = _container.Resolve<ITaskScheduler>();
        }

        /// <summary>
        /// Each Revit version gets its own mix of handlers: 2018 to 2020 use the compact asset set
        /// and extended helpers throughout, and each older version uses standard helpers in more
        /// places.
        /// </summary>
        private void OverrideStaticInstance(string revitVersionNumber)
        {
            switch (revitVersionNumber)
            {
                case "2020":
                case "2019":
                case "2018":
                {
                    GeometryHelpers.Assets = new CompactAssetSet();
                    GeometryHelpers.Faces = new ExtendedFaceSet();
                    GeometryHelpers.Planes = new ExtendedPlaneSet();
                    GeometryHelpers.Views = new ExtendedViewSet();
                    GeometryHelpers.Parameters = new ExtendedParameterSet();
                    GeometryHelpers.ProjectLocations = new ExtendedProjectLocationSet();
                }
                break;
                case "2017":
                {
                    GeometryHelpers.Assets = new DefaultAssetSet();
                    GeometryHelpers.Faces = new ExtendedFaceSet();
                    GeometryHelpers.Planes = new ExtendedPlaneSet();
                    GeometryHelpers.Views = new ExtendedViewSet();
                    GeometryHelpers.Parameters = new ExtendedParameterSet();
                    GeometryHelpers.ProjectLocations = new StandardProjectLocationSet();
                }
                break;
                case "2016":
                {
                    GeometryHelpers.Assets = new DefaultAssetSet();
                    GeometryHelpers.Faces = new ExtendedFaceSet();
                    GeometryHelpers.Planes = new StandardPlaneSet();
                    GeometryHelpers.Views = new StandardViewSet();
                    GeometryHelpers.Parameters = new ExtendedParameterSet();
                    GeometryHelpers.ProjectLocations = new StandardProjectLocationSet();
                }
                break;
                case "2015":
                {
                    GeometryHelpers.Assets = new DefaultAssetSet();
                    GeometryHelpers.Faces = new StandardFaceSet();
                    GeometryHelpers.Planes = new StandardPlaneSet();
                    GeometryHelpers.Views = new StandardViewSet();
                    GeometryHelpers.Parameters = new StandardParameterSet();
                    GeometryHelpers.ProjectLocations = new StandardProjectLocationSet();
                }
                break;
            }

            // A version not listed in the switch assigns nothing, so any earlier values are left
            // as they were; the asset set is registered only when one exists.
            if (GeometryHelpers.Assets != null)
            {
                _container
                    .RegisterInstance(
                        GeometryHelpers.Assets);
            }
        }

        private async Task LoadPatches()
        {
            var hostRunner = _container.Resolve<IHostRunner>();
            await hostRunner.RunAsync();
        }

        private bool InitializeLogger()
        {
            try
            {
                var hostStarter = _container.Resolve<IHostStarter>();
                // The call blocks on the asynchronous initialisation, so it runs synchronously on
                // the thread that calls Execute.
                _loggerBootstrapper
                    .InitializeLogger(hostStarter)
                    .GetAwaiter().GetResult();
                return true;
            }
            catch (Exception exception)
            {
                // Failures are logged as fatal and turned into a false result instead of being
                // thrown back into Revit.
                Log2.LogException(_logger, exception, nameof(PostApplicationStartup), LogLevel.Fatal);
                return false;
            }
        }

        /// <summary>
        ///     The OnShutdown method is called by Revit when Revit closes. This method should be used to perform clean up work and
        ///     persist any information that needs to be saved.
        /// </summary>
        /// <param name="application">
        ///     UIControlledApplication object to which the external application is connected. The OnShutdown
        ///     method is called by Revit when Revit closes. This method should be used to perform clean up work and persist any
        ///     information that needs to be saved.
        /// </param>
        /// <returns>
        ///     Indicates if the external application completes its work successfully. Return Result.Failed if the external
        ///     application encounters an error during the course of its execution.
        /// </returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            // OnShutdown has no guard for start-up having stopped early, so this resolve still
            // happens if logger initialisation failed.
            var folderWatcher = _container.Resolve<FolderWatcher>();
            folderWatcher.Stop();

            // Shutdown is reported as failed only when flushing the logger throws.
            return FlushLogger() ? Result.Succeeded : Result.Failed;
        }

        private bool FlushLogger()
        {
            try
            {
                _loggerBootstrapper
                    .FlushLogger()
                    .GetAwaiter().GetResult();
                return true;
            }
            catch (Exception exception)
            {
                Log2.LogException(_logger, exception, "Failed to flush logger", LogLevel.Error);
                return false;
            }
        }

        #endregion
    }
}
