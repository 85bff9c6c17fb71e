/*
 * Watches the per-user Revit.ini of one Revit version and reports its full path through
 * IniChanged. Activate builds the folder under the roaming application data directory, creates a
 * watcher for Revit.ini, hooks its Changed event and starts it. It then raises IniChanged once, so
 * subscribers read the current file straight away. Deactivate unhooks, stops and disposes the
 * watcher. Exceptions thrown by subscribers are logged instead of reaching the caller.
 */
using System;
using System.IO;
using Eltador.FileSystem;

namespace Eltador.Revit.Plugin
{
    public partial class RevitIniObserver
    {
        public event EventHandler<string> IniChanged;

        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        private IFileSystemWatcher _fileSystemWatcher;
        // Note: For debounce logic
        private int _pendingChangeEvents;

        public RevitIniObserver(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        public void Activate(string revitVersionName)
        {
            // The folder is ApplicationData joined with Autodesk\Revit and the version name, with
            // Revit.ini expected directly inside it.
            var iniFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                         "Autodesk\\Revit",
                                         revitVersionName);

            _fileSystemWatcher
                = _fileSystemProvider.CreateFileSystemWatcher(iniFolder,
                                                              "Revit.ini",
                                                              WatcherSpecs.File);
            _fileSystemWatcher.Changed += IniFileChanged;
            _fileSystemWatcher.Activate();

            RaiseIniChanged(Path.Combine(iniFolder, "Revit.ini"));
        }

        public void Deactivate()
        {
            // The null check lets Deactivate run safely before Activate has created a watcher.
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.Changed -= IniFileChanged;
                _fileSystemWatcher.Deactivate();
                _fileSystemWatcher.Dispose();
            }
        }

        private void RaiseIniChanged(string iniPath)
        {
            // Catching here keeps a failing subscriber from breaking Activate or the watcher's
            // change handling. The exception is logged and then dropped.
            try
            {
                IniChanged?.Invoke(this, iniPath);
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        }
    }
}
