/*
 * Keeps an ordered list of existing directories read from a watched settings section. It raises
 * StartupCompleted whenever that list changes. On each folder change, the section's entry is split
 * on '|' and each part is resolved against several base locations. Parts that match no directory
 * are logged and dropped. GetFamilyNames returns a copy of the current list.
 */
namespace MaterialConversion
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public class LinkedPathProvider : IApplicationHost
	{
		#region Private Fields

		private readonly FolderWatcher _FolderWatcher;
		private readonly SettingsReader _SettingsReader;
		private readonly Logger _LogWriter;
		/// <summary>
		/// This is the directory of the host process's executable, used as a fallback base for
		/// relative entries.
		/// </summary>
		private readonly string _OriginalAssemblyPath;
		private List<string> _Paths;

		#endregion Private Fields

		#region Public Constructors

		public LinkedPathProvider(FolderWatcher folderWatcher, SettingsReader settingsReader, Logger logWriter)
		{
			_FolderWatcher = folderWatcher;
			_SettingsReader = settingsReader;
			_LogWriter = logWriter;
			_Paths = new List<string>();
			_OriginalAssemblyPath = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
			_FolderWatcher.FolderChanged += OnSettingsChanged;
		}

		#endregion Public Constructors

		#region Public Events

		public event EventHandler StartupCompleted;

		#endregion Public Events

		#region Public Methods

		public string[] GetFamilyNames()
		{
			return _Paths.ToArray();
		}

		#endregion Public Methods

		#region Private Methods

		private void ChangeSettings(string entries)
		{
			if (!_SettingsReader.TryLoadSection(entries, StringResources.ReadString(115), out var settings))
				return;
			if (!settings.TryGetValue(StringResources.ReadString(138), out var newPath))
				return;
			if (string.IsNullOrEmpty(newPath))
				return;

			// If the base-path value is missing, basePath stays null and the base-path step in
			// GetCheckedAbsolutePath is skipped.
			settings.TryGetValue(StringResources.ReadString(201), out var basePath);
			var origPaths = _Paths;
			// The list is replaced even when it is equal to the old one, so later reads always see
			// the latest resolution.
			_Paths = GetPathsInCorrectOrder(basePath, newPath);

			// The event fires only when the resolved list differs in its contents or order. For
			// example, swapping two entries fires it, while an unchanged list does not.
			if (origPaths.Count != _Paths.Count
				|| !origPaths.SequenceEqual(_Paths))
			{
				StartupCompleted?.Invoke(this, EventArgs.Empty);
			}
		}

		private List<string> GetPathsInCorrectOrder(string additionalPath, string additionalSearchPathsSetting)
		{
			var pathsInCorrectOrder = new List<string>();

			// Resolved entries keep their listed order. Entries that cannot be resolved are
			// skipped, not replaced.
			foreach (var originalPath in additionalSearchPathsSetting.Split('|'))
			{
				if (!GetCheckedAbsolutePath(originalPath, out var workingPath, additionalPath))
					continue;

				pathsInCorrectOrder.Add(workingPath);
			}

			return pathsInCorrectOrder;
		}

		private void OnSettingsChanged(object sender, string newEntries)
		{
			ChangeSettings(newEntries);
		}

		/// <summary>
		/// The checks run in a fixed order: the entry itself if it is rooted, then the base path,
		/// then the executable's directory, then the current working directory. The first existing
		/// directory wins. For example, entry "Lib" with base "C:\Data" gives "C:\Data\Lib" if that
		/// folder exists.
		/// </summary>
		private bool GetCheckedAbsolutePath(string originalPath, out string path, string additionalPath)
		{
			if (Path.IsPathRooted(originalPath))
			{
				if (Directory.Exists(originalPath))
				{
					path = originalPath;
					return true;
				}
			}

			if (!string.IsNullOrEmpty(additionalPath))
			{
				if (Directory.Exists(additionalPath + @"\" + originalPath))
				{
					path = Path.Combine(additionalPath, originalPath);
					return true;
				}
			}

			var relativePath = Path.Combine(_OriginalAssemblyPath, originalPath);
			if (Directory.Exists(relativePath))
			{
				path = relativePath;
				return true;
			}

			var currentDirectoryPath = Path.Combine(Directory.GetCurrentDirectory(), originalPath);
			if (Directory.Exists(currentDirectoryPath))
			{
				path = currentDirectoryPath;
				return true;
			}

			Log2.CreateInfo(_LogWriter, StringResources.ReadString(227) + originalPath);

			path = null;
			return false;
		}

		#endregion Private Methods
	}
}
