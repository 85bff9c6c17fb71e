/*
 * Watches a folder under the user's application-data directory for last-write changes and raises
 * FolderChanged with a file path. Starting the watch raises the event once right away. Each change
 * starts a thread-pool debounce, so a burst of changes raises a single event. Exceptions thrown by
 * handlers are logged rather than passed on.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Eltador.Common.ErrorReporting;
using Eltador.Common.Extensions;
using Eltador.Common.Services;

namespace App
{
	/// <summary>
	/// Handles filechanges in the ApplicationData folder.
	/// </summary>
	public class FamilyFolderWatcher
	{
		private readonly CommandData commandData;

		private readonly ILogger2 logger;

		private FileWatcher fileWatcher;

		/// <summary>
		/// Number of debounce delays still running; it is changed only through Interlocked because
		/// change events are handled on thread-pool tasks.
		/// </summary>
		private int pendingChanges;

		public FamilyFolderWatcher(CommandData commandData, ILogger2 logger)
		{
			this.commandData = commandData;
			this.logger = logger;
		}

		public event EventHandler<string> FolderChanged;

		public void StartWatching(string folderName)
		{
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), EmbeddedStrings.GetString(4158), folderName);
			this.fileWatcher = this.commandData.CreateFileSystemWatcher(path, EmbeddedStrings.GetString(4187), FileWatcherOptions.LastWrite);
			this.fileWatcher.Changed += new FileSystemEventHandler(this.OnFileChanged);
			this.fileWatcher.StartWatching();
			// Raised once before any change occurs, with the watched pattern joined to the folder
			// path.
			this.RaiseFolderChanged(Path.Combine(path, EmbeddedStrings.GetString(4187)));
		}

		/// <summary>
		/// Preffered way of unregistering from the file watcher
		/// </summary>
		public void StopWatching()
		{
			if (this.fileWatcher != null)
			{
				this.fileWatcher.Changed -= new FileSystemEventHandler(this.OnFileChanged);
				this.fileWatcher.StopWatching();
				this.fileWatcher.Dispose();
			}
		}

		private void OnFileChanged(object sender, FileSystemEventArgs eventArgs)
		{
			Task.Run(() => this.RunDebounced(eventArgs));
		}

		private void RaiseFolderChanged(string path)
		{
			try
			{
				EventHandler<string> eventHandler = this.FolderChanged;
				if (eventHandler != null)
				{
					eventHandler(this, path);
				}
			}
			catch (Exception e)
			{
				// A failing subscriber is logged here, so the watcher and the debounce task keep
				// running.
				LogWriter.LogException(this.logger, e, null, LogLevel.Error);
			}
		}

		private async Task RunDebounced(FileSystemEventArgs eventArgs)
		{
			Interlocked.Increment(ref this.pendingChanges);
			await Task.Delay(TimeSpan.FromMilliseconds(250.0));
			// Example: changes at 0, 100 and 200 ms raise the count to 3. The delays end at 250,
			// 350 and 450 ms with counts 2, 1 and 0, so only the last change raises the event.
			if (Interlocked.Decrement(ref this.pendingChanges) == 0)
			{
				this.RaiseFolderChanged(eventArgs.FullPath);
			}
		}
	}
}
