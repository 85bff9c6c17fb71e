/*
 * Locates a requested file by building an ordered list of candidate full paths and returning the
 * first one the asset catalog reports as existing. The constructor computes the program-files
 * folders, application-data folders and version label once. TryFindFile fetches the host's folders
 * and passes them to BuildCandidatePaths. That method normalizes the request into a SearchState
 * and runs six private steps that append candidates in a fixed order, so earlier steps take
 * priority. An exception anywhere in the search is logged together with the request and the host
 * folders, and the call reports failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MaterialConversion
{
    /// <summary>
    /// This class is used to search for a requested file in a list of candidate folders:
    /// the folders reported by the application, the shared program files and application data folders,
    /// the folder of the requesting file and the installation folder.
    /// </summary>
    public class PathResolver
    {
        #region Private members

        private readonly IApplicationHost applicationHost;
        private readonly IInstallInfo installInfo;
        private readonly IAssetCatalog assetCatalog;
        private readonly Logger logger;
        /// <summary>
        /// Four folders built by ProgramFilesPaths; each is tried with the bare file name.
        /// </summary>
        private readonly string[] programFilesFolders;
        private readonly string[] appDataFolders;
        /// <summary>
        /// Inserted as a folder level in the version-specific program-files candidate for unrooted
        /// requests.
        /// </summary>
        private readonly string versionLabel;

        #endregion // Private members

        private static readonly char[] InvalidPathChars = Path.GetInvalidPathChars();
        /// <summary>
        /// Returns false for null, because null?.IndexOfAny yields null and null is not equal to
        /// -1. It also returns false for any string that contains a character invalid in paths.
        /// </summary>
        private static bool IsValidLocalPath(string str) => str?.IndexOfAny(InvalidPathChars) == -1;

        /// <summary>
        /// Create new instance.
        /// </summary>
        /// <param name="versionInfo">Information about the running Revit version.</param>
        /// <param name="applicationHost">Host that reports the folders to be included in the search.</param>
        /// <param name="logger"></param>
        /// <param name="installInfo">Installation information providing the root path.</param>
        /// <param name="assetCatalog">Used to check whether a candidate file exists.</param>
        public PathResolver(IRevitVersionInfo versionInfo, IApplicationHost applicationHost, Logger logger, IInstallInfo installInfo, IAssetCatalog assetCatalog)
        {
            this.applicationHost = applicationHost;
            this.installInfo = installInfo;
            this.assetCatalog = assetCatalog;
            this.logger = logger;
            // ToArray runs the iterator once, so the environment lookups are not repeated on every
            // search.
            this.programFilesFolders = PathResolver.ProgramFilesPaths().ToArray();
            this.appDataFolders = PathResolver.AppDataPaths(versionInfo.RevitVersion).ToArray();
            this.versionLabel = LabelLookup.GetLabel(versionInfo.RevitVersion);
        }

        /// <summary>
        /// On success, foundPath holds the first existing candidate. On a miss or an exception, it
        /// is the empty string and the method returns false. The directory argument is passed
        /// through Path.GetDirectoryName, so it is treated as the path of the requesting file, not
        /// as a folder.
        /// </summary>
        public bool TryFindFile(string filePath, string directory, out string foundPath)
        {
            try
            {
                // The host folders are fetched again on every call and are not cached.
                var folders = this.applicationHost.GetFamilyNames();
                foreach (var candidatePath in this.BuildCandidatePaths(filePath, directory, folders, this.installInfo))
                {
                    // Candidates are checked in list order and the loop stops at the first hit, so
                    // a file found by an earlier step hides later copies.
                    if (this.assetCatalog.FileExists(candidatePath))
                    {
                        foundPath = candidatePath;
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                // The host is queried again so the log entry lists the folders that were searched.
                var s = string.Join(StringResources.ReadString(5858), this.applicationHost.GetFamilyNames());
                Log2.WriteException(
                    this.logger,
                    exception,
                    StringResources.ReadString(5861) + filePath +
                    StringResources.ReadString(5886) + directory +
                    StringResources.ReadString(5915) + s + StringResources.ReadString(4252),
                    LogLevel.Error);
            }

            // Reached both when no candidate exists and after a logged exception.
            foundPath = string.Empty;
            return false;
        }

        #region Private methods

        /// <summary>
        /// For a relative request, folder plus the relative path is added before folder plus the
        /// bare name. For example, folder "D:\lib" with "sub\x.dll" gives "D:\lib\sub\x.dll", then
        /// "D:\lib\x.dll". A rooted request gets only the bare name, because combining with a
        /// rooted path would just return that path.
        /// </summary>
        private void GetAssemblyPathFromFolder(string folder, ref PathResolver.SearchState state)
        {
            if (!state.isRooted)
                state.candidates.Add(Path.Combine(folder, state.filePath));
            state.candidates.Add(Path.Combine(folder, state.baseFileName));
        }

        /// <summary>
        /// A rooted request is tried exactly as given, ahead of every folder-based candidate.
        /// </summary>
        private void AddInDirectoryBasedCandidates(ref PathResolver.SearchState state)
        {
            if (state.isRooted)
                state.candidates.Add(state.filePath);
        }

        private void ExternalToolFoldersCandidates(ref PathResolver.SearchState state)
        {
            foreach (string programFilesFolder in this.programFilesFolders)
            {
                state.candidates.Add(Path.Combine(programFilesFolder, state.baseFileName));
            }

            // The version-specific folder keeps the relative path, so it is skipped for rooted
            // requests.
            if (!state.isRooted)
            {
                state.candidates.Add(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                        StringResources.ReadString(5952),
                        StringResources.ReadString(5983),
                        this.versionLabel,
                        state.filePath));
            }
        }

        private void GetCandidatesFromDirectories(ref PathResolver.SearchState state)
        {
            foreach (string folder in state.directories)
            {
                this.GetAssemblyPathFromFolder(folder, ref state);
            }
        }

        private void GetCandidatesFromRequestingFileDirectory(ref PathResolver.SearchState state)
        {
            // Skips the step when no requesting file is given or its path has no parent, as with a
            // drive root.
            if (string.IsNullOrEmpty(state.directory))
                return;

            string path = Path.GetDirectoryName(state.directory);
            if (string.IsNullOrEmpty(path))
                return;

            // Adds the parent folder itself and then two named subfolders, each through
            // GetAssemblyPathFromFolder.
            this.GetAssemblyPathFromFolder(path, ref state);
            this.GetAssemblyPathFromFolder(Path.Combine(path, StringResources.ReadString(6002)), ref state);
            this.GetAssemblyPathFromFolder(Path.Combine(path, StringResources.ReadString(6019)), ref state);
        }

        private void GetCandidatesFromPathFile(ref PathResolver.SearchState state)
        {
             // RootPath must not be null, since Path.Combine would throw; any such exception is
             // caught and logged by TryFindFile.
             state.candidates.Add(Path.Combine(state.installInfo.RootPath, StringResources.ReadString(358), StringResources.ReadString(6019), state.baseFileName));
        }

        private void GetCandidatesFromAppDataFolders(ref PathResolver.SearchState state)
        {
            foreach (string appDataFolder in this.appDataFolders)
            {
                state.candidates.Add(Path.Combine(appDataFolder, state.baseFileName));
            }
        }

        #endregion // Private methods

        #region Public stuff

        /// <summary>
        /// Returns the candidates in priority order without removing duplicates, so the same path
        /// can appear and be checked more than once.
        /// </summary>
        internal IEnumerable<string> BuildCandidatePaths(
            string filePath,
            string directory,
            IEnumerable<string> directories,
            IInstallInfo installInfo)
        {
            PathResolver.SearchState state = new PathResolver.SearchState()
            {
                filePath = filePath,
                owner = this,
                directories = directories,
                directory = directory,
                installInfo = installInfo
            };
            // A null filePath throws here. TryFindFile catches that and logs it instead of letting
            // it escape.
            state.filePath = state.filePath.Replace('/', '\\');
            // When the marker string is present, only the text before the first '|' is kept,
            // reduced to its file name. For example, "lib/b.dll|x" becomes "lib\b.dll|x" and then
            // "b.dll".
            if (state.filePath.Contains(StringResources.ReadString(5858)))
                state.filePath = Path.GetFileName(state.filePath.Split('|')[0]);
            // An invalid path yields no candidates, so TryFindFile returns false without logging
            // anything.
            if (!PathResolver.IsValidLocalPath(state.filePath))
                return Enumerable.Empty<string>();
            state.candidates = new List<string>();
            // isRooted and baseFileName are set once here and then read by every later step.
            state.isRooted = Path.IsPathRooted(state.filePath);
            state.baseFileName = Path.GetFileName(state.filePath);

            // Execution order
            this.AddInDirectoryBasedCandidates(ref state);
            this.ExternalToolFoldersCandidates(ref state);
            this.GetCandidatesFromDirectories(ref state);
            this.GetCandidatesFromRequestingFileDirectory(ref state);
            this.GetCandidatesFromPathFile(ref state);
            this.GetCandidatesFromAppDataFolders(ref state);

            return state.candidates;
        }

        /// <summary>
        /// Get the folders below the common program files folder.
        /// </summary>
        private static IEnumerable<string> ProgramFilesPaths()
        {
            string root = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86),
                StringResources.ReadString(5952),
                StringResources.ReadString(5983),
                StringResources.ReadString(6002));
            yield return root;
            // After the root, this yields root\3, root\2 and root\1, each with a named subfolder.
            // That makes four folders in all, in descending order.
            for (int index = 3; index > 0; index--)
            {
                yield return Path.Combine(root, index.ToString(), StringResources.ReadString(15126));
            }
        }

        /// <summary>
        /// Get the folders below the common application data folder for the given version.
        /// </summary>
        private static IEnumerable<string> AppDataPaths(RevitReleaseLevel releaseLevel)
        {
            // Two prefixes, each joined with a separator and the version label, give two
            // application-data folders in this order.
            foreach (string prefix in new[] { StringResources.ReadString(15135), StringResources.ReadString(15142) })
            {
                yield return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    StringResources.ReadString(15149),
                    prefix + StringResources.ReadString(2147) + LabelLookup.GetLabel(releaseLevel),
                    StringResources.ReadString(15166));
            }
        }

        #endregion // Public stuff

        /// <summary>
        /// Object that caches infomation for the search.
        /// </summary>
        private struct SearchState
        {
            /// <summary>
            /// Passed by ref through every step, so all steps fill one shared candidates list and
            /// read the same flags without copying the struct.
            /// </summary>
            public bool isRooted;
            public List<string> candidates;
            public string filePath;
            public string baseFileName;
            public PathResolver owner;
            public IEnumerable<string> directories;
            public string directory;
            public IInstallInfo installInfo;
        }
    }
}
