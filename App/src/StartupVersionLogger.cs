using Autodesk.Revit.UI;
using System;

namespace App
{
    /// <summary>
    /// Starts watching the family folder of the running version and refreshes materials when the item source changes.
    /// </summary>
    public class StartupVersionLogger
    {
        public StartupVersionLogger(
            INamedItemSource itemSource,
            UIControlledApplication application,
            FamilyFolderWatcher folderWatcher,
            LiveSyncController handler,
            ApplicationHost scheduler)
        {
            // Watching starts as soon as the object is built, for the version name of the running
            // application.
            folderWatcher.StartWatching(application.ControlledApplication.VersionName);
            itemSource.Changed += OnStartup;

            void OnStartup(object sender, EventArgs args)
            {
                // The refresh is scheduled through the host rather than run inside the change
                // event.
                scheduler.Schedule(handler.RefreshMaterials);
            }
        }
    }
}
