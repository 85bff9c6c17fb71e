/*
 * Resolves file paths against the file system and the project's directory tree, and caches which
 * textures have an alpha channel. TryFindFile tries an existing rooted path first, then the path
 * relative to the project directory, then a recursive search of that directory by file name.
 * Search results, including misses, and alpha checks are cached for the session's lifetime, so
 * files added or removed later are not noticed until a new session is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.FileSystem;
using Eltador.Materials.Textures;

namespace Eltador.IO
{
    public class FileFinderSession : IFileFinderSession
    {
        private readonly string _projectDirectory;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IAlphaMaskExtractor _alphaMaskExtractor;
        private readonly ILogger _logger;
        /// <summary>
        /// Keyed by bare file name; a null value records that a search found nothing.
        /// </summary>
        private readonly Dictionary<string, string> _documentDirectorySearchPatternLookupCache;
        private readonly Dictionary<string, bool> _alphaChannelCache;

        public FileFinderSession(IFileSystemProvider fileSystemProvider, IAlphaMaskExtractor alphaMaskExtractor, ILogger logger, string projectPath)
        {
            _fileSystemProvider = fileSystemProvider;
            _alphaMaskExtractor = alphaMaskExtractor;
            _logger = logger;

            // Without a project path only rooted paths can be found. Path.GetDirectoryName turns
            // the project file's path into its folder.
            if (!string.IsNullOrEmpty(projectPath))
            {
                _projectDirectory = Path.GetDirectoryName(projectPath);
            }

            _documentDirectorySearchPatternLookupCache = new Dictionary<string, string>();
            _alphaChannelCache = new Dictionary<string, bool>();
        }

        /// <summary>
        /// On success filePath holds the found path; on failure it is left unchanged. A rooted path
        /// that doesn't exist still falls through to the search by file name. Unauthorized access
        /// and invalid path arguments are logged and reported as false.
        /// </summary>
        public bool TryFindFile(ref string filePath)
        {
            try
            {
                var isFilePathRooted = Path.IsPathRooted(filePath);

                if (isFilePathRooted)
                {
                    if (_fileSystemProvider.Exists(filePath))
                    {
                        return true;
                    }
                }

                if (_projectDirectory != null)
                {
                    if (!isFilePathRooted)
                    {
                        if (TryFindFileInDocumentDirectoryByUnrootedPath(ref filePath))
                        {
                            return true;
                        }
                    }

                    if (TryFindFileInDocumentDirectoryByEnumeration(ref filePath))
                    {
                        return true;
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                _logger.LogException(ex);
            }
            catch (ArgumentException ex)
            {
                _logger.LogException(ex);
            }

            return false;
        }

        /// <summary>
        /// Each path is passed to the extractor once per session; later calls return the cached
        /// answer.
        /// </summary>
        public bool HasAlphaChannel(string texturePath)
        {
            if (!_alphaChannelCache.TryGetValue(texturePath, out var hasAlpha))
            {
                hasAlpha = _alphaMaskExtractor.HasAlphaChannel(texturePath);
                _alphaChannelCache[texturePath] = hasAlpha;
            }

            return hasAlpha;
        }

        private bool TryFindFileInDocumentDirectoryByUnrootedPath(ref string filePath)
        {
            var path = Path.Combine(_projectDirectory, filePath);
            if (_fileSystemProvider.Exists(path))
            {
                filePath = path;
                return true;
            }

            return false;
        }

        private bool TryFindFileInDocumentDirectoryByEnumeration(ref string filePath)
        {
            // Only the file name is the key, so "textures/wood.png" and a missing absolute path
            // ending in wood.png resolve to the same cached match.
            var searchPattern = Path.GetFileName(filePath);

            if (_documentDirectorySearchPatternLookupCache.ContainsKey(searchPattern))
            {
                var pathAlreadyLookedUp = _documentDirectorySearchPatternLookupCache[searchPattern];
                if (pathAlreadyLookedUp is not null)
                {
                    filePath = pathAlreadyLookedUp;
                    return true;
                }

                return false;
            }

            // Takes the first match the provider enumerates anywhere below the project directory.
            var pathFound = _fileSystemProvider.EnumerateFiles(_projectDirectory, searchPattern, SearchOption.AllDirectories).FirstOrDefault();
            if (pathFound is not null)
            {
                _documentDirectorySearchPatternLookupCache[searchPattern] = pathFound;
                filePath = pathFound;
                return true;
            }

            _documentDirectorySearchPatternLookupCache[searchPattern] = null;
            return false;
        }
    }
}
