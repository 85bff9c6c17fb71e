/*
 * Computes the absolute paths of renderer folders, installer output and the application's
 * executables and assemblies, switching between an installed layout and a developer source tree.
 * The static constructor decides the layout once per process from which files sit beside the
 * assembly, then fixes the root folder. Every instance constructor and ResolveBinPath read those
 * two static fields, so all instances report the same paths. In a developer tree the root is found
 * by walking upward to the folder holding Source\Eltador.Plugins.sln.
 */
using System;
using System.IO;

namespace Eltador.IO
{
    public class ApplicationDirectories : IApplicationDirectories
    {
        private static readonly FileSystemStructure Structure;
        private static readonly string Root;

        /// <summary>
        /// Structure must be assigned before Root because the choice of root depends on it; if no
        /// repository root is found, the exception escapes the static constructor, surfaces as a
        /// TypeInitializationException and leaves the type unusable for the rest of the process.
        /// </summary>
        static ApplicationDirectories()
        {
            var pathToCurrentAssembly = typeof(ApplicationDirectories).Assembly.GetFileDir();
            Structure = GetFileSystemStructure();
            Root = Structure == FileSystemStructure.DevBuild
                       ? GetRepositoryRoot(pathToCurrentAssembly)
                       : Path.GetDirectoryName(pathToCurrentAssembly);
        }

        public ApplicationDirectories()
        {
            PathToRendererBinaries = Path.Combine(Root, "Renderer", "Bin64");
            PathToRendererTextures = Path.Combine(Root, "Renderer", "SystemData", "Textures");

            PathToDependencyInstaller = Path.Combine(Root, "Installer", "Output");

            ProxyPluginAssemblyFile = ResolveBinPath("Eltador.Proxy.Plugin", "Eltador.Proxy.Plugin.dll");

            CadRemoteAssemblyFile = ResolveBinPath("Eltador.Cad.Remote", "Eltador.Cad.Remote.dll");

            EltadorApplicationExe = ResolveBinPath("Eltador.Application", "Eltador.Application.exe");

            // An empty file name makes ResolveBinPath return the output folder itself, so this
            // property and EltadorStandaloneHostLauncherDir are directories rather than files.
            LocalizationBaseDir = ResolveBinPath("Eltador.Localization", string.Empty);

            CustomAssetEditorLauncherExe = ResolveBinPath("Eltador.CustomAssetEditorLauncher",
                "Eltador.CustomAssetEditorLauncher.exe");

            EltadorStandaloneHostLauncherDir = ResolveBinPath("Eltador.HostLauncher", string.Empty);

            // Built from PathToRendererBinaries, so it must stay after that assignment.
            AssetConverterGltfExe = Path.Combine(PathToRendererBinaries, "AssetConverterglTF.exe");
        }

        public string RootPath => Root;

        public string PathToRendererBinaries { get; }
        public string PathToRendererTextures { get; }

        public string PathToDependencyInstaller { get; }

        public string ProxyPluginAssemblyFile { get; }

        public string CadRemoteAssemblyFile { get; }

        public string EltadorApplicationExe { get; }

        public string LocalizationBaseDir { get; }

        public string CustomAssetEditorLauncherExe { get; }

        public string EltadorStandaloneHostLauncherDir { get; }


        public string AssetConverterGltfExe { get; }


        private static string ResolveBinPath(string projectFolder, string fileName)
        {
            // In a developer build the path follows the project output layout, e.g.
            // Root\Source\Eltador.Application\bin\<Configuration>\net48\Eltador.Application.exe.
            return Structure == FileSystemStructure.DevBuild
                       ? Path.Combine(Root, "Source", projectFolder, "bin", BuildMode.Configuration, "net48", fileName)
                       : Path.Combine(Root, "Bin64", fileName);
        }

        private static string ResolveCppBinPath(string projectFolder, string fileName)
        {
            // Native outputs use a bin/x64 platform folder and no framework folder, while the
            // installed layout is the same Bin64 folder that managed outputs use.
            return Structure == FileSystemStructure.DevBuild
                       ? Path.Combine(Root, "Source", projectFolder, "bin/x64", BuildMode.Configuration, fileName)
                       : Path.Combine(Root, "Bin64", fileName);
        }

        /// <summary>
        /// Walks up one directory per call until Source\Eltador.Plugins.sln is found; reaching a
        /// drive root gives null from GetDirectoryName and ends the walk with the exception.
        /// </summary>
        private static string GetRepositoryRoot(string dir)
        {
            if (dir == null || dir == "") throw new Exception("Couldn't find repository root directory");

            if (File.Exists(Path.Combine(dir, @"Source\Eltador.Plugins.sln")))
                return dir;
            return GetRepositoryRoot(Path.GetDirectoryName(dir));
        }

        private static FileSystemStructure GetFileSystemStructure()
        {

            // The candidate root is the parent of the directory GetFileDir returns for BuildMode's
            // assembly, e.g. an assembly in C:\App\Bin64 gives C:\App, which counts as installed
            // only if both C:\App\Bin64\Eltador.Core.dll and C:\App\Renderer\Bin64\Eltador.dll
            // exist; otherwise a developer tree is assumed.
            var rootCandidate = Path.GetDirectoryName(typeof(BuildMode).Assembly.GetFileDir());


            return File.Exists(Path.Combine(rootCandidate, "Bin64", "Eltador.Core.dll")) &&
                   File.Exists(Path.Combine(rootCandidate, "Renderer", "Bin64", "Eltador.dll"))
                       ? FileSystemStructure.InstalledEltador
                       : FileSystemStructure.DevBuild;
        }


        /// <summary>
        /// True only when a folder named Source that holds Eltador.Plugins.sln is the hint or one
        /// of its six nearest ancestors.
        /// </summary>
        internal static bool IsHintCorrect(string hint)
        {
            // Maximum lookup depth of 7
            for (int i = 0; i < 7 && hint != null; i++, hint = Path.GetDirectoryName(hint))
                if (File.Exists(Path.Combine(hint, "Eltador.Plugins.sln")) && Path.GetFileNameWithoutExtension(hint) == "Source")
                    return true;
            return false;
        }
    }
}
