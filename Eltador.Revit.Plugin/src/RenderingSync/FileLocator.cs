/*
 * Resolves a rendering asset reference, such as a texture or IES profile, to an existing file. It
 * builds an ordered list of candidate paths and returns the first one the file-system provider
 * reports as present. The constructor computes the Revit texture and IES folders and the version
 * string once. GetPossibleFilePaths orders candidates as follows: absolute path, shared material
 * textures, additional asset folders, folders beside the project, then IES folders. Search probes
 * them in that order, logs any exception, and otherwise reports not found with the original
 * reference.
 */
using Eltador.FileSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public class FileLocator : IFileLocator
    {
        private readonly IAdditionalRenderingAssetPaths _additionalRenderingAssetPaths;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;
        private readonly string[] _revitTextureDirectories;
        private readonly string[] _revitIesProfileDirectories;
        private readonly string _revitVersion;

        public FileLocator(IRevitVersionInformation versionInformation, IAdditionalRenderingAssetPaths additionalRenderingAssetPaths, ILogger logger, IFileSystemProvider fileSystemProvider)
        {
            _additionalRenderingAssetPaths = additionalRenderingAssetPaths;
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
            // ToArray runs the lazy iterators once here, so the special-folder lookups happen at
            // construction rather than on every search.
            _revitTextureDirectories = GetRevitTexturesDirectories().ToArray();
            _revitIesProfileDirectories = GetRevitIesProfileDirectories(versionInformation.RevitVersion).ToArray();
            _revitVersion = RevitVersionMap.GetRevitVersionAsString(versionInformation.RevitVersion);
        }

        private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();
        /// <summary>
        /// For a null path the ?. expression is null, which does not equal -1, so null counts as
        /// invalid.
        /// </summary>
        private static bool IsValidPath(string path) => path?.IndexOfAny(InvalidPathChars) == -1;

        internal IEnumerable<string> GetPossibleFilePaths(string searchPath, string projectPath, IEnumerable<string> additionalRenderingAssetPaths)
        {
            searchPath = searchPath.Replace('/', '\\');
            // Only the part before the first '|' is kept, reduced to its file name; for example
            // "C:\a\b.png|x" becomes "b.png", which is then no longer rooted.
            if (searchPath.Contains("|"))
            {
                searchPath = Path.GetFileName(searchPath.Split(new[] { '|' }, 2)[0]);
            }
            if (!IsValidPath(searchPath))
            {
                // A reference with invalid path characters gets no candidates, so Search reports
                // it as not found.
                return Enumerable.Empty<string>();
            }
            var result = new List<string>();
            var isRooted = Path.IsPathRooted(searchPath);
            var searchFile = Path.GetFileName(searchPath);
            // For a relative reference, both the full relative path and the bare file name are
            // tried under path. For example, "maps\wood.jpg" under D:\Assets gives
            // D:\Assets\maps\wood.jpg and then D:\Assets\wood.jpg. A rooted reference gets only
            // the file-name form.
            void AddFileAndRelativeFile(string path)
            {
                if (!isRooted)
                {
                    result.Add(Path.Combine(path, searchPath));
                }
                result.Add(Path.Combine(path, searchFile));
            }
            void AddAbsolutePath() {
                if (isRooted)
                {
					result.Add(searchPath);
				}
            }
            void AddRevitTextureDirectories() {
			    foreach (var textureDirectory in _revitTextureDirectories)
			    {
			        result.Add(Path.Combine(textureDirectory, searchFile));
			    }
                if (!isRooted) {
				    // Relative references are also tried under the version-specific shared
				    // Materials folder, keeping any subfolders they contain.
				    result.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Autodesk Shared", "Materials", _revitVersion, searchPath));
			    }
            }
            void AddAdditionalRenderingAssetPaths() {
			    foreach (var assetPath in additionalRenderingAssetPaths)
			    {
			        AddFileAndRelativeFile(assetPath);
			    }
            }
            void AddProjectRelativePaths()
            {
                // Project folders are used only when the project path contains no invalid path
                // characters.
                if (!string.IsNullOrEmpty(projectPath) && IsValidPath(projectPath))
                {
                    // GetDirectoryName drops the project file name; a project path with no folder
                    // part gives an empty result and adds no candidates.
                    var directory = Path.GetDirectoryName(projectPath);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        AddFileAndRelativeFile(directory);
                        AddFileAndRelativeFile(Path.Combine(directory, "Textures"));
                        AddFileAndRelativeFile(Path.Combine(directory, "Sounds"));
                    }
			    }
            }
            void AddRevitIesProfileDirectory() {
				foreach (var iesDirectory in _revitIesProfileDirectories)
				{
					result.Add(Path.Combine(iesDirectory, searchFile));
				}
			}
			// The call order sets the lookup priority, because Search stops at the first candidate
			// that exists.
			AddAbsolutePath();
            AddRevitTextureDirectories();
            AddAdditionalRenderingAssetPaths();
            AddProjectRelativePaths();
            AddRevitIesProfileDirectory();
            return result;
        }

        private static IEnumerable<string> GetRevitTexturesDirectories()
        {
            string textureDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86), "Autodesk Shared", "Materials", "Textures");
            yield return textureDirectory;
            // Yields the base Textures folder, then its 3\Mats, 2\Mats and 1\Mats subfolders,
            // highest number first.
            for (int i = 3; i > 0; i--)
            {
                yield return Path.Combine(textureDirectory, i.ToString(), "Mats");
            }
        }

        private static IEnumerable<string> GetRevitIesProfileDirectories(RevitVersion revitVersion)
        {
            // One IES folder per prefix under CommonApplicationData, for example Autodesk\RAC
            // <version>\IES and then Autodesk\RVT <version>\IES.
            foreach (var p in new[] { "RAC", "RVT" })
            {
                yield return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Autodesk", $"{p} {RevitVersionMap.GetRevitVersionAsString(revitVersion)}", "IES");
            }
        }


        public bool Search(string searchPath, string projectPath, out string file)
        {
            try
            {
                // The additional paths are read on each search, so a change to them takes effect
                // without rebuilding the locator.
                var additionalRenderingAssetPaths = _additionalRenderingAssetPaths.GetPaths();
                foreach (var possibleFilePath in GetPossibleFilePaths(searchPath, projectPath, additionalRenderingAssetPaths))
                {
                    if (_fileSystemProvider.Exists(possibleFilePath))
                    {
                        file = possibleFilePath;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from building or probing the candidates is logged together with the
                // inputs, and the search then ends as not found.
                var additionalPaths = string.Join("|", _additionalRenderingAssetPaths.GetPaths());
                _logger.LogException(ex, $"(searchPath={searchPath}, projectPath={projectPath}, additionalPaths={additionalPaths})", LogLevel.Error);
            }

            // When nothing is found, the out value is the unchanged input reference rather than
            // null.
            file = searchPath;
            return false;
        }
    }
}
