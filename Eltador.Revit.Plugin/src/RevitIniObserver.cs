/*
 * Watches Revit.ini in a per-version folder under the roaming application data directory and
 * publishes the ini path through IniChanged. Activate builds the folder path, creates a watcher
 * limited to Revit.ini, hooks its Changed event and starts it, then raises IniChanged once right
 * away so that subscribers see the current file. Deactivate unhooks, stops and disposes the
 * watcher. Exceptions thrown by subscribers are logged instead of propagated.
 */
using System;
using System.IO;
using Eltador.FileSystem;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Observes Revit's ini file to detect when Revit has been restarted. This is a workaround for Revit exiting prior
    /// to WM_CLOSE which caused Eltador never knowing about the exit and the extension not working.
    /// </summary>
    public partial class RevitIniObserver
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        private IFileSystemWatcher? _fileSystemWatcher;
        /// <summary>
        /// Not read or written in the members of this class part.
        /// </summary>
        private int _pendingChangeEvents;

        public event EventHandler<string>? IniChanged;
        
        public RevitIniObserver(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        public void Activate(string revitVersionName)
        {
            // For a version name V, this resolves to the roaming AppData folder followed by
            // Autodesk\Revit\V, and the watched file is Revit.ini inside that folder.
            string directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"Autodesk\Revit",
                revitVersionName);
            
            // The field holds only the most recent watcher, so Activate is meant to be paired with
            // Deactivate before it is called again.
            _fileSystemWatcher = _fileSystemProvider.CreateFileSystemWatcher(directory, "Revit.ini", WatcherSpecs.Default);

            _fileSystemWatcher.Changed += IniFileChanged;
            _fileSystemWatcher.Activate();
            
            // Raised directly, not through the watcher. This means the first notification happens
            // even if the file never changes.
            RaiseIniChanged(Path.Combine(directory, "Revit.ini"));
        }

        public void Deactivate()
        {
            // Calling Deactivate before Activate does nothing.
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.Changed -= IniFileChanged;
                _fileSystemWatcher.Deactivate();
                _fileSystemWatcher.Dispose();
            }
        }

        private void RaiseIniChanged(string iniPath)
        {
            try
            {
                // With no subscribers, nothing is invoked.
                IniChanged?.Invoke(this, iniPath);
            }
            catch (Exception e)
            {
                // Keeps a failing subscriber from breaking Activate or the watcher's event
                // callback.
                _logger.LogException(e);
            }
        }
    }
}
