/*
 * Turns file paths stored in a Rhino document into paths of files that exist. The factory builds
 * one resolver per document file name, so each resolver searches that document's folder and keeps
 * its own cache. TryNormalize tries the path as given, then the path relative to the folder, then
 * a recursive search for the bare file name. Both hits and misses of that search are cached by
 * file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ClippingPlanes
{
    public class FilePathResolverFactory : INormalizerProvider
    {
        private readonly FileInfoProvider _fileService;
        private readonly ExportLog _messageService;

        public FilePathResolverFactory(FileInfoProvider fileService, ExportLog messageService)
        {
            _fileService = fileService;
            _messageService = messageService;
        }

        /// <summary>
        /// A new resolver per call, so caches are not shared between documents.
        /// </summary>
        public ITextNormalizer GetNormalizer(string rhinoDocInputFileName)
        {
            return new FilePathResolver(_fileService, _messageService, rhinoDocInputFileName);
        }
    }

    public class FilePathResolver : ITextNormalizer
    {
        /// <summary>
        /// Folder of the document file; it stays null when no name was given, and then only
        /// absolute, existing paths resolve.
        /// </summary>
        private readonly string _workingDirectory;
        private readonly FileInfoProvider _fileService;
        private readonly ExportLog _messageService;
        /// <summary>
        /// Maps a file name to the full path found for it, or to null when a search for it already
        /// failed.
        /// </summary>
        private readonly Dictionary<string, string> _fileNameDictionary;

        public FilePathResolver(FileInfoProvider fileService, ExportLog messageService, string rhinoDocInputFileName = default(string))
        {
            _fileService = fileService;
            _messageService = messageService;
            if (!string.IsNullOrEmpty(rhinoDocInputFileName))
            {
                _workingDirectory = Path.GetDirectoryName(rhinoDocInputFileName);
            }

            _fileNameDictionary = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns true, possibly rewriting filePath, when a file is found; on false the path is
        /// left unchanged. Argument and access exceptions, such as invalid characters or a denied
        /// folder, are logged and give false.
        /// </summary>
        public bool TryNormalize(ref string filePath)
        {
            try
            {
                var pathIsRooted = Path.IsPathRooted(filePath);

                if (pathIsRooted && _fileService.Exists(filePath))
                {
                    return true; // path is absolute and exists
                }

                if (_workingDirectory != null)
                {
                    if (!pathIsRooted && TryReplaceRelativePathToAbsoluteOne(ref filePath))
                    {
                        return true; // path is relative and exists
                    }
                    // Also reached for rooted paths that don't exist, e.g. an absolute path whose
                    // folder is missing: its file name is then searched for under the document
                    // folder.
                    if (TryReplaceBrokenRelativePathToAbsoluteOne(ref filePath))
                    {
                        return true; // path is relative ,Rhino's broken and exists
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                ErrorReporter.LogException(_messageService, ex, null, LogLevel.Error);
            }
            catch (ArgumentException ex)
            {
                ErrorReporter.LogException(_messageService, ex, null, LogLevel.Error);
            }
            return false;
        }

        private bool TryReplaceRelativePathToAbsoluteOne(ref string filePath)
        {
            // With folder docs and path tex\wood.png this checks docs\tex\wood.png.
            var absolutePath = Path.Combine(_workingDirectory, filePath);
            if (_fileService.Exists(absolutePath))
            {
                filePath = absolutePath;
                return true;
            }
            return false;
        }

        private bool TryReplaceBrokenRelativePathToAbsoluteOne(ref string filePath)
        {
            // Only the file name is the key, so tex\wood.png and old\wood.png resolve to the same
            // found file.
            var file = Path.GetFileName(filePath);
            if (_fileNameDictionary.ContainsKey(file))
            {
                var result = _fileNameDictionary[file];
                if (result != null)
                {
                    filePath = result;
                    return true;
                }

                return false; // known to be not existing
            }

            // Searches all subfolders using the file name as the pattern and takes the first match
            // the file service yields.
            var foundPath = _fileService.EnumerateFiles(_workingDirectory, file, SearchOption.AllDirectories).FirstOrDefault();

            if (foundPath != null)
            {
                _fileNameDictionary[file] = foundPath;
                filePath = foundPath;
                return true; // path was wrong and file could be located inside doc structure
            }

            // Caching the miss avoids walking the directories again for the same name.
            _fileNameDictionary[file] = null; // known to not exist
            return false; // file is nowhere in given path
        }
    }
}
