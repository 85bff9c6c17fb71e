using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace App
{
    /// <summary>
    /// Keeps a list of existing search directories read from a watched settings file.
    /// </summary>
    public class SearchPathWatcher : INamedItemSource
    {
        #region Fields

        /// <summary>
        /// The folder watcher reporting changed settings files
        /// </summary>
        readonly FamilyFolderWatcher folderWatcher;

        /// <summary>
        /// The settings file loader
        /// </summary>
        readonly IniFileLoader iniFileLoader;

        /// <summary>
        /// The logger
        /// </summary>
        readonly ILogger2 logger;

        /// <summary>
        /// Directory of the entry assembly
        /// </summary>
        readonly string assemblyDir;

        /// <summary>
        /// The currently resolved search directories
        /// </summary>
        List<string> paths;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchPathWatcher" /> class.
        /// </summary>
        /// <param name="folderWatcher">Folder watcher</param>
        /// <param name="iniFileLoader">Settings file loader</param>
        /// <param name="logger">Logger</param>
        public SearchPathWatcher(FamilyFolderWatcher folderWatcher, IniFileLoader iniFileLoader, ILogger2 logger)
        {
            this.folderWatcher = folderWatcher;
            this.iniFileLoader = iniFileLoader;
            this.logger = logger;
            paths = new List<string>();

            // Get an absolute path to entry assembly
            assemblyDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

            folderWatcher.FolderChanged += OnFolderChanged;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Occurs when the list of search directories has changed.
        /// </summary>
        public event EventHandler Changed;

        #endregion

        #region Methods

        /// <summary>
        /// Returns the currently resolved search directories.
        /// </summary>
        /// <returns>Search directories</returns>
        public string[] GetNames()
        {
            return paths.ToArray();
        }

        /// <summary>
        /// Reads the search directories from the given settings file and raises <see cref="Changed"/> when they differ.
        /// </summary>
        /// <param name="file">Settings file</param>
        private void Reload(string file)
        {
            // Nothing changes and no event is raised when the file fails to load, or when the
            // search entry is missing or empty.
            if (iniFileLoader.TryLoad(file, EmbeddedStrings.GetString(115), out Dictionary<string, string> values))
            {
                if (values.TryGetValue(EmbeddedStrings.GetString(138), out string searchPaths) && !string.IsNullOrEmpty(searchPaths))
                {
                    // The base directory is optional; when absent it stays null and the
                    // base-directory step in TryResolve is skipped.
                    values.TryGetValue(EmbeddedStrings.GetString(201), out string baseDirectory);

                    // The list is swapped for a new instance instead of being edited in place, so
                    // arrays already returned by GetNames stay as they were.
                    var previous = paths;
                    paths = ResolvePaths(baseDirectory, searchPaths);

                    // Order counts: the same folders in a different order still raise Changed.
                    if (previous.Count != paths.Count || !previous.SequenceEqual(paths))
                        Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Splits the search path list and keeps the entries that resolve to an existing directory.
        /// </summary>
        /// <param name="baseDirectory">Base directory for relative entries</param>
        /// <param name="searchPaths">'|' separated search paths</param>
        /// <returns>Resolved directories</returns>
        private List<string> ResolvePaths(string baseDirectory, string searchPaths)
        {
            var result = new List<string>();

            // Empty entries, such as those from "a||b", are tried against each base and then
            // logged as missing.
            foreach (var path in searchPaths.Split('|'))
            {
                if (TryResolve(path, out string resolved))
                    result.Add(resolved);
            }

            return result;

            // Tries each candidate in a fixed order (rooted path, base directory, entry assembly
            // folder, current directory) and takes the first folder that exists.
            bool TryResolve(string path, out string resolved)
            {
                if (Path.IsPathRooted(path) && Directory.Exists(path))
                {
                    resolved = path;
                    return true;
                }

                // The existence check builds the path by joining with a separator string, while
                // the stored value comes from Path.Combine, so both forms must point to the same
                // folder.
                if (!string.IsNullOrEmpty(baseDirectory) && Directory.Exists(baseDirectory + EmbeddedStrings.GetString(224) + path))
                {
                    resolved = Path.Combine(baseDirectory, path);
                    return true;
                }

                var assemblyPath = Path.Combine(assemblyDir, path);
                if (Directory.Exists(assemblyPath))
                {
                    resolved = assemblyPath;
                    return true;
                }

                // Depends on the process working directory at reload time, so one entry can
                // resolve differently on different reloads.
                var currentPath = Path.Combine(Directory.GetCurrentDirectory(), path);
                if (Directory.Exists(currentPath))
                {
                    resolved = currentPath;
                    return true;
                }

                // Entries that do not resolve are logged and dropped, so the result can hold fewer
                // entries than the input or none.
                LogWriter.Warn(logger, EmbeddedStrings.GetString(227) + path);
                resolved = null;
                return false;
            }
        }

        /// <summary>
        /// Reloads the search directories when a watched file has changed.
        /// </summary>
        private void OnFolderChanged(object sender, string file)
        {
            Reload(file);
        }

        #endregion
    }
}
