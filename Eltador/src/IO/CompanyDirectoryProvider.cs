/*
 * Resolves company data folders. A parent folder can be joined with the current name directly, or
 * with a legacy lookup that falls back to the older folder name when only that one exists on disk.
 * The per-user roaming folder is created on demand. The legacy lookups and the writable folder are
 * cached per instance, so each is resolved on disk once. All disk access goes through the injected
 * file-system provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eltador.FileSystem;

namespace Eltador.IO
{
    public class CompanyDirectoryProvider : ICompanyDirectoryProvider
    {
        /// <summary>
        /// The shared default instance, so its caches are common to every caller that uses it.
        /// </summary>
        public static ICompanyDirectoryProvider Instance { get; } = new CompanyDirectoryProvider(new NativeFileSystemProvider(new EmptyLogger()));

        private readonly IFileSystemProvider _fileSystemProvider;
        /// <summary>
        /// Cached results are keyed by the parent path only. Once resolved, an answer stays fixed
        /// for this instance even if folders are later created or removed.
        /// </summary>
        private readonly Dictionary<string, string> _cachedPaths = new Dictionary<string, string>();
        string _cachedDataDirectory = string.Empty;

        public CompanyDirectoryProvider(IFileSystemProvider fileSystemProvider)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        public string GetLegacyCompanyDirectory(string parentPath)
        {
            return GetSpecialFolder(parentPath, CompanyDirectoryConstants.CompanyPathCurrent, CompanyDirectoryConstants.CompanyPathOld, _cachedPaths);
        }

        private string GetSpecialFolder(string parentPath, string newPath, string oldPath, Dictionary<string, string> cachedPaths)
        {
            // A cache hit returns without touching the disk. Because of this check, the Add below
            // never sees a key twice on one thread.
            if (cachedPaths.TryGetValue(parentPath, out var path))
            {
                return path;
            }
            var newFolder = Path.Combine(parentPath, newPath);
            var oldFolder = Path.Combine(parentPath, oldPath);
            var folder = GetDirectoryWithFallback(newFolder, oldFolder);
            cachedPaths.Add(parentPath, folder);
            return folder;
        }

        public string GetCompanyDirectory(string parentPath)
        {
            // Joins the path only: there is no existence check, no fallback and no caching.
            return Path.Combine(parentPath, CompanyDirectoryConstants.CompanyPathCurrent);
        }

        public string GetWritableDirectory()
        {
            if (_cachedDataDirectory != string.Empty)
            {
                return _cachedDataDirectory;
            }
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CompanyDirectoryConstants.CompanyPathCurrent);
            // The folder is created before the path is cached. If creation throws, nothing is
            // cached and the next call tries again.
            _fileSystemProvider.CreateDirectory(path);
            _cachedDataDirectory = path;
            return path;
        }

        /// <summary>
        /// The order is: the current folder if it exists, else the older folder if it exists, else
        /// the current folder.
        /// </summary>
        private string GetDirectoryWithFallback(string dir, string fallback)
        {
            try
            {
                if (_fileSystemProvider.DirectoryExists(dir))
                {
                    return dir;
                }
            }
            catch (Exception)
            {
                // ignored - if the new company directory already exists the Exists call can fail due to lack of permissions
            }

            try
            {
                if (_fileSystemProvider.DirectoryExists(fallback))
                {
                    return fallback;
                }
            }
            catch(Exception)
            {
                // If checking the older folder fails, the current path is returned.
                return dir;
            }

            // Neither folder was found, or the current one could not be checked but probably
            // exists: the current path is returned.
            return dir;
        }
    }
}
