using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Versioning;
using Eltador.FileSystem;

namespace Eltador.IO
{
    public class SpecialPaths : ISpecialPaths
    {
        /// <summary>
        /// Directory (of this dotnet assembly) in which <see cref="Eltador"/> binaries are supposed to be installed.
        /// </summary>
        public static string ThisAssemblyDir { get; } = GetThisAssemblyDir();

        /// <summary>
        /// A helper for locating data directories in an Eltador repo.
        /// It finds an ancestor directory containing the repo-marker.txt file.
        /// If the file is found, it can find resources in other subdirectories of Source/CAD, since the layout in this
        /// repo is <code>root/Source/CAD/{CAD plugin}/addons/{assembly name}</code>.
        /// If the file is not found, it (the caller) must fallback to <see cref="ThisAssemblyDir" />.
        /// </summary>
        public static string? EltadorRepoRoot { get; } = FindEltadorRepoRoot();

        /// <summary>
        /// Root directory where Eltador logs are supposed to end up.
        /// </summary>
        public static string LogsDirectory { get; } = GetLogsDirectory();

        /// <summary>
        /// A directory, in older versions of Eltador, where logs were sometimes stored on Windows, their last fallback storage.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static string LegacyLogsDirectory { get; } = Path.Combine(TempPath.GetTempPath(), CompanyDirectoryConstants.CompanyPathCurrent, "Logs");

        public static IEnumerable<string> GetAllLogsDirectories()
        {
            // The current logs folder comes first, then the legacy temp folder, and the legacy one
            // only on Windows.
            yield return LogsDirectory;
            if (OperatingSystem.IsWindows()) yield return LegacyLogsDirectory;
        }

        public static string UserHomeDirectory
        {
            get
            {
                // On Linux/Mac always use the home directory defined in $HOME
                // https://github.com/microsoft/dotnet/blob/master/Documentation/core-concepts.md#specialfolderoptionsdonotverify-changes-the-semantics-of-shfgetfolderpath
                return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile, Environment.SpecialFolderOption.DoNotVerify);
            }
        }

        public string ResourcesDirectory => ResolveDir("Resources");

        public string DataDirectory => ResolveDir("Data");

        private static string GetThisAssemblyDir()
        {
            string path;
            try
            {
                path = typeof(SpecialPaths).Assembly.GetFileDir();
            }
            catch (UriFormatException)
            {
                // In case the crash happens on the machine
                // of someone who installed their Windows in Japanese, for example.
                path = AppContext.BaseDirectory;
            }

            // If the assembly folder is a symlink, its final target is used, otherwise the path as
            // found.
            var directoryInfo = new DirectoryInfo(path);
            return directoryInfo.ResolveLinkTarget(true)
                    ?.FullName
                ?? path;
        }

        private static string ResolveDir(string dirName)
        {
            // Resources or Data inside the repo root.
            if (EltadorRepoRoot != null)
            {
                // Inside the repo, these resolve to the shared Source/CAD folders instead of the
                // install folder.
                return Path.Combine(EltadorRepoRoot, "Source", "CAD", dirName);
            }

            // Resources or Data inside the addon dir.
            return Path.Combine(ThisAssemblyDir, dirName);
        }

        /// <summary>
        /// Walks up from the assembly folder to the file system root and returns the first folder
        /// holding repo-marker.txt, or null.
        /// </summary>
        private static string? FindEltadorRepoRoot()
        {
            var cursorDir = ThisAssemblyDir;

            while (!string.IsNullOrEmpty(cursorDir))
            {
                if (File.Exists(Path.Combine(cursorDir, "repo-marker.txt")))
                {
                    return cursorDir;
                }

                // GetDirectoryName returns null at the root, which ends the loop.
                cursorDir = Path.GetDirectoryName(cursorDir)!;
            }

            return null;
        }

        private static string GetLogsDirectory()
        {
            if (OperatingSystem.IsWindows())
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    CompanyDirectoryConstants.CompanyPathCurrent,
                    "Logs");
            }
            else
            {
                // On non-Windows systems, logs go to the macOS-style Library/Logs folder under
                // home.
                return Path.Combine(UserHomeDirectory, "Library", "Logs", CompanyDirectoryConstants.CompanyPathCurrent);
            }
        }
    }

}
