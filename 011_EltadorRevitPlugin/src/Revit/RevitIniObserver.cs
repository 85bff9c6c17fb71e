using Eltador.FileSystem;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Revit.Plugin.Revit
{
   /// <summary>
   /// Watches this Revit version's Revit.ini and reports its path when it changes, including once
   /// right after activation.
   /// </summary>
   public class RevitIniObserver
   {
      public event EventHandler<string> IniChanged;

      private readonly IFileSystemProvider _fileSystemProvider;
      private readonly ILogger _logger;
      private IFileSystemWatcher _fileSystemWatcher;
      private int _pendingChangeEvents;

      public RevitIniObserver(IFileSystemProvider fileSystemProvider, ILogger logger)
      {
         _fileSystemProvider = fileSystemProvider;
         _logger = logger;
      }

      public void Activate(string revitVersionName)
      {
         var iniDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk\\Revit", revitVersionName);
         _fileSystemWatcher = _fileSystemProvider.CreateFileSystemWatcher(iniDir, "Revit.ini", WatcherSpecs.ChangeLastWrite);
         _fileSystemWatcher.Changed += IniFileChanged;
         _fileSystemWatcher.Activate();
         // Raised at once so listeners read the current settings without waiting for a change.
         RaiseIniChanged(Path.Combine(iniDir, "Revit.ini"));
      }

      public void Deactivate()
      {
         // Activate can be called again after this, because it creates a new watcher.
         if (_fileSystemWatcher != null)
         {
            _fileSystemWatcher.Changed -= IniFileChanged;
            _fileSystemWatcher.Deactivate();
            _fileSystemWatcher.Dispose();
         }
      }

      /// <summary>
      /// async void: exceptions in the handler are caught in RaiseIniChanged, because otherwise
      /// they could not be observed.
      /// </summary>
      private async void IniFileChanged(object __, FileSystemEventArgs e)
      {
         // A file modification event is triggered multiple times in rapid succession.
         // Apparently the only way to avoid this is to wait a little before handling
         // the event. Additionally, the Revit.ini file is modified multiple times in
         // rapid succession. To de-duplicated as many change events as possible, we
         // wait 250 ms (found in trial / error) and only raise event once all pending
         // change events have completed.
         Interlocked.Increment(ref _pendingChangeEvents);
         await Task.Delay(TimeSpan.FromMilliseconds(250));
         // Only the last change within a burst raises the event. For example, three changes 100 ms
         // apart give one event, 250 ms after the third.
         if (Interlocked.Decrement(ref _pendingChangeEvents) == 0)
            RaiseIniChanged(e.FullPath);
      }

      private void RaiseIniChanged(string iniPath)
      {
         try
         {
            IniChanged?.Invoke(this, iniPath);
         }
         catch (Exception e)
         {
            _logger.LogException(e);
         }
      }
   }
}
