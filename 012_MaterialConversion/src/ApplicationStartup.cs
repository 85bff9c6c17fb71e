using System;
using Autodesk.Revit.UI;

// ReSharper disable once CheckNamespace
namespace MaterialConversion
{
    /// <summary>
    ///     Startup tasks of the application.
    /// </summary>
    /// <remarks>
    ///     Starts watching the Revit version's folder and reacts once the host has completed its startup.
    /// </remarks>
    public partial class ApplicationStartup
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="sdkApplication">The host providing the startup event.</param>
        /// <param name="sdkUiApplication">The Revit UI application.</param>
        /// <param name="folderWatcher">The watcher started for the Revit version.</param>
        /// <param name="viewSyncController">The view synchronization controller.</param>
        /// <param name="scheduler">The task scheduler.</param>
        /// <param name="reporter">The logger.</param>
#pragma warning disable CA1062    // Null check is done explicitly one level above
        public ApplicationStartup(
            IApplicationHost sdkApplication,
            UIControlledApplication sdkUiApplication,
            FolderWatcher folderWatcher,
            ViewSyncController viewSyncController,
            ITaskScheduler scheduler,
            Logger reporter)
#pragma warning restore CA1062
        {
            // The state object outlives this constructor because the event handler keeps a
            // reference to it.
            var state = new StartupState();
            state.Scheduler = scheduler;
            state.Host = viewSyncController;
            state.Reporter = reporter;

            // The watcher is started with the host's version name, for example the display name of
            // the running release.
            var versionString = sdkUiApplication.ControlledApplication.VersionName;
            // Starts before the host finishes starting, so watching is already active by the time
            // StartupCompleted fires.
            folderWatcher.Start(versionString);
            
            // React once the host has completed its startup
            sdkApplication.StartupCompleted += new EventHandler(state.OnStartupCompleted);
        }

        private sealed partial class StartupState
        {
            /// <summary>
            /// Filled by the constructor before the handler is subscribed, so the handler never
            /// sees these fields unset.
            /// </summary>
            public ITaskScheduler Scheduler;
            public ViewSyncController Host;
            public Logger Reporter;
        }
    }
}
