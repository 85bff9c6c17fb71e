/*
 * Turns a staged standalone directory into one Windows executable. CopyErrorHandlerAssemblies and
 * CopyHostAssemblies copy fixed file lists from the host launcher directory into the Bin64
 * subfolder of the target directory, plus a localization satellite assembly for each non-default
 * language. Compile then packs every file under the source directory into a temporary gzip archive
 * through CompressDirectory and CompressFile, records each relative path and size in an index,
 * compiles the embedded loader sources against .NET Framework 4 references, and emits the
 * executable with archive and index as managed resources and an icon as a Win32 resource. The copy
 * methods must run before Compile, because Compile archives only what already sits in the
 * directory.
 */
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.FileSystem;
using Eltador.IO;
using Eltador.Localization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Eltador.StandaloneExport
{
    using Commands = Eltador.Localization.Commands;

    /// <summary>
    /// Builds the loader executable from embedded C# sources with Roslyn and embeds the staged
    /// files as a gzip archive plus a text index.
    /// </summary>
    public class StandaloneLoaderCompiler
    {
        private readonly IApplicationDirectories _applicationDirectories;

        /// <summary>
        /// Read only when Compile is asked for the custom icon; its inner Value is the path of the
        /// icon file.
        /// </summary>
        private readonly ISetting<Setting.CustomIconFile> _customIconSetting;

        private readonly IFileSystemProvider _fileSystemProvider;

        private readonly ILanguagesProvider _languagesProvider;

        private readonly ILogger _logger;

        /// <summary>
        /// Each name is loaded through GetLoaderSourceFile, so each must exist as an embedded
        /// resource; a missing one makes the StreamReader constructor throw on the null stream.
        /// </summary>
        private static readonly IReadOnlyCollection<string> LoaderCodeFiles = new string[5] { "StandaloneLoader.Program.cs", "StandaloneLoader.DependencyInstaller.Runner.cs", "StandaloneLoader.DependencyInstaller.DependencyDownloadFailedException.cs", "StandaloneLoader.DependencyInstaller.DependencyInstallFailedException.cs", "StandaloneLoader.DependencyInstaller.VisualCppRedistributable2015Installer.cs" };

        public StandaloneLoaderCompiler(ILogger logger, IApplicationDirectories applicationDirectories, ISetting<Setting.CustomIconFile> customIconSetting, IFileSystemProvider fileSystemProvider, ILanguagesProvider languagesProvider)
        {
            _applicationDirectories = applicationDirectories;
            _customIconSetting = customIconSetting;
            _fileSystemProvider = fileSystemProvider;
            _languagesProvider = languagesProvider;
            _logger = logger;
        }

        /// <summary>
        /// Sources are embedded resources named "Eltador.Resources." plus the file name; a missing
        /// one gives a null stream.
        /// </summary>
        private static string GetLoaderSourceFile(string fileName)
        {
            using Stream stream = typeof(StandaloneLoaderCompiler).Assembly.GetManifestResourceStream("Eltador.Resources." + fileName);
            using StreamReader streamReader = new StreamReader(stream);
            return streamReader.ReadToEnd();
        }

        public void CopyErrorHandlerAssemblies(string targetDir)
        {
            // Lands in Bin64 beside the host assemblies and overwrites any existing copy of the
            // same name.
            CopyAssemblies(targetDir, new[]
                {
                    "Eltador.Base.dll",
                    "Eltador.Cad.Abstractions.dll",
                    "Eltador.Cad.Base.dll",
                    "Eltador.Common.dll",
                    "Eltador.Core.dll",
                    "Eltador.RendererApi.dll",
                    "Eltador.Standalone.ErrorHandler.exe",
                    "Eltador.WindowsAPICodePack.dll",
                    "Newtonsoft.Json.dll"
                });
        }

        public void CopyHostAssemblies(string targetDir)
        {
            // The list is fixed, so a host dependency not named here is not copied into the
            // standalone.
            CopyAssemblies(targetDir, new[] 
            {
                "Eltador.Account.Adapter.dll",
                "Eltador.AssetDeployment.Adapter.dll",
                "Eltador.AssetDeployment2.Adapter.dll",
                "Eltador.AssetEditing.AssetConversion.dll",
                "Eltador.BimTrack.Integration.dll",
                "Eltador.ClickTracking.Adapter.dll",
                "Eltador.Common.Gui.dll",
                "Eltador.Core.Gui.dll",
                "Eltador.Core.Gui.Renderer.dll",
                "Eltador.Feedback.Adapter.dll",
                "Eltador.FileFormats.dll",
                "Eltador.HostLauncher.exe",
                "Eltador.Host.exe",
                "Eltador.LanguageReporting.Adapter.dll",
                "Eltador.License.Adapter.dll",
                "Eltador.Localization.dll",
                "Eltador.ManagedExportUtilities.dll",
                "Eltador.MaterialDeployment.Adapter.dll",
                "Eltador.Panorama.Adapter.dll",
                "Eltador.SiteContext.dll",
                "Eltador.Versioning.Adapter.dll",
                "Eltador.UserAccount.Adapter.dll",
                "Eltador.WebServices.Adapters.Core.dll",
                "Eltador.WebServices.Core.dll",
                "Eltador.WebStandalone.Adapter.dll",
                "Eltador.WindowsAPICodePack.Shell.dll",
                "CsvHelper.dll",
                "GlmSharpStd.dll",
                "log4net.dll",
                "Unity.Container.dll",
                "Unity.Abstractions.dll",
                "System.ValueTuple.dll",
                "System.Runtime.CompilerServices.Unsafe.dll"
            });
            // The default language lives in the main assembly, so only satellite resource
            // assemblies of other languages are copied.
            var otherLanguages = _languagesProvider.SupportedLanguages.Where(l => !l.Equals(_languagesProvider.AssemblyDefaultLanguage));
            foreach (CultureInfo language in otherLanguages)
            {
                // Satellite assemblies go to Bin64 plus the culture name, for example Bin64\de-DE,
                // the folder layout .NET probes for resource assemblies.
                string targetLanguageDirectory = Path.Combine(targetDir, "Bin64", language.Name);
                _fileSystemProvider.CreateDirectory(targetLanguageDirectory);
                // Overwriting lets a repeated copy into the same staging directory succeed.
                _fileSystemProvider.Copy(Path.Combine(_applicationDirectories.LocalizationBaseDir, language.Name, "Eltador.Localization.resources.dll"), Path.Combine(targetLanguageDirectory, "Eltador.Localization.resources.dll"), overwrite: true);
            }
        }

        private void CopyAssemblies(string targetDir, params string[] assemblyNames)
        {
            string bin64Dir = Path.Combine(targetDir, "Bin64");
            // Bin64 is only created when targetDir already exists; otherwise the copies below
            // fail.
            if (_fileSystemProvider.DirectoryExists(targetDir))
            {
                _fileSystemProvider.CreateDirectory(bin64Dir);
            }
            // Every name is taken from this one directory and keeps its file name inside Bin64.
            string eltadorStandaloneHostLauncherDir = _applicationDirectories.EltadorStandaloneHostLauncherDir;
            foreach (string fileName in assemblyNames)
            {
                _fileSystemProvider.Copy(Path.Combine(eltadorStandaloneHostLauncherDir, fileName), Path.Combine(bin64Dir, fileName), overwrite: true);
            }
        }

        public void Compile(string sourceDir, string targetFullPath, bool useCustomCaptionIcon = false)
        {
            // A unique archive name in the shared temp path, deleted first so stale data is never
            // embedded.
            string archivePath = Path.Combine(TempPath.GetTempPath(), Path.GetRandomFileName());
            if (_fileSystemProvider.Exists(archivePath))
            {
                _fileSystemProvider.Delete(archivePath);
            }
            // Filled by CompressDirectory in archive order, so the index lists files in the same
            // order as the archive records.
            List<string> archivedFiles = new List<string>();
            CompressDirectory(sourceDir, archivePath, archivedFiles);
            // A random identity name for the compiled assembly; it is unrelated to the output file
            // name in targetFullPath.
            string assemblyName = Path.GetRandomFileName();
            // The loader targets the .NET 4 framework on the machine; any missing reference aborts
            // before compiling.
            string[] frameworkReferencePaths = new string[3]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Microsoft.NET\\Framework\\v4.0.30319\\mscorlib.dll",
                Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Microsoft.NET\\Framework\\v4.0.30319\\System.dll",
                Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Microsoft.NET\\Framework\\v4.0.30319\\System.Windows.Forms.dll"
            };
            // Checked with the file system provider before Roslyn sees the paths, so a machine
            // without these files gets Net40FrameworkMissingException rather than a compiler
            // error. The archive written above is not deleted on this path.
            if (frameworkReferencePaths.Any((string reference) => !_fileSystemProvider.Exists(reference)))
            {
                throw new Net40FrameworkMissingException();
            }
            MetadataReference[] references = new MetadataReference[frameworkReferencePaths.Length];
            for (int i = 0; i < frameworkReferencePaths.Length; i++)
            {
                references[i] = MetadataReference.CreateFromFile(frameworkReferencePaths[i]);
            }
            // Streams open lazily during Emit, so the archive must still exist then.
            ResourceDescription dataResource = new ResourceDescription("EltadorLoader.Resources.StandaloneData", () => _fileSystemProvider.OpenRead(archivePath), isPublic: true);
            // Index lines are "relativePath|size", for example "Bin64\\log4net.dll|301568", joined
            // with "\n".
            string fileList = string.Join("\n", archivedFiles.Select((string s) => $"{s}|{_fileSystemProvider.GetFileInfo(Path.Combine(sourceDir, s)).Length}"));
            // Returns a fresh stream each time Emit asks for the index resource.
            Stream openFileList() => new MemoryStream(Encoding.UTF8.GetBytes(fileList));
            ResourceDescription dataIndexResource = new ResourceDescription("EltadorLoader.Resources.DataIndex", openFileList, isPublic: true);
            // WindowsApplication yields an executable with no console window; each source is
            // parsed on its own with no file path attached.
            CSharpCompilation cSharpCompilation = CSharpCompilation.Create(assemblyName, LoaderCodeFiles.Select((string x) => CSharpSyntaxTree.ParseText(GetLoaderSourceFile(x))), references, new CSharpCompilationOptions(OutputKind.WindowsApplication, reportSuppressedDiagnostics: false, null, null, null, null, OptimizationLevel.Release));
            using Stream stream = _fileSystemProvider.OpenWrite(targetFullPath);
            // The output file is opened before compiling, so it exists even when compilation
            // fails.
            _logger.LogInformation("Compiling EltadorStandaloneLoader...");
            // Also the fallback icon when the custom icon cannot be turned into Win32 resources.
            string defaultIconPath = Path.Combine(_applicationDirectories.RootPath, "Resources", "Eltador.ico");
            using MemoryStream memoryStream = new MemoryStream(useCustomCaptionIcon ? _fileSystemProvider.ReadAllBytes(_customIconSetting.Value.Value) : _fileSystemProvider.ReadAllBytes(defaultIconPath));
            Stream win32Resources;
            try
            {
                // A custom icon that cannot be read as an icon falls back to the default
                // application icon.
                win32Resources = cSharpCompilation.CreateDefaultWin32Resources(versionResource: false, noManifest: true, null, memoryStream);
            }
            catch
            {
                // This fallback opens a new stream on the default icon file for the retry.
                win32Resources = cSharpCompilation.CreateDefaultWin32Resources(versionResource: false, noManifest: true, null, _fileSystemProvider.OpenRead(defaultIconPath));
            }
            EmitResult emitResult;
            try
            {
                // No PDB or XML documentation stream is passed, so only the executable is written;
                // the archive and index are added as public managed resources.
                emitResult = cSharpCompilation.Emit(stream, null, null, win32Resources, new ResourceDescription[2] { dataResource, dataIndexResource });
            }
            finally
            {
                // Runs even when Emit throws, so the temporary archive is removed once Emit has
                // been attempted.
                win32Resources?.Dispose();
                _fileSystemProvider.Delete(archivePath);
            }
            if (!emitResult.Success)
            {
                // Only errors and warnings promoted to errors are logged; the caller just gets a
                // generic failure message.
                foreach (Diagnostic error in emitResult.Diagnostics.Where((Diagnostic diagnostic) => diagnostic.IsWarningAsError || diagnostic.Severity == DiagnosticSeverity.Error))
                {
                    // Each diagnostic becomes one log line of its id and message.
                    _logger.LogWarning(error.Id + ": " + error.GetMessage());
                    Console.Error.WriteLine();
                }
                // Only the localized title reaches the caller; the diagnostic details are in the
                // log alone.
                throw new Exception(Commands.StandaloneExport_Error_Title);
            }
            _logger.LogInformation("Compilation successful!");
        }

        /// <summary>
        /// Uses 1024-based units; int.MaxValue, 2147483647 bytes, gives 1.9999999991 and rounds to
        /// 2.0.
        /// </summary>
        private static double ToGigabytes(long bytes)
        {
            // Example: 3221225472 bytes gives 3.0.
            return Math.Round(bytes / 1024.0 / 1024.0 / 1024.0, 3);
        }

        private void CompressDirectory(string dir, string gzipFile, ICollection<string> contents)
        {
            using IDisposable scope = _logger.BeginScope("Compressing standalone files", "Finished compressing");
            // All files in all subdirectories are included, in the order the provider returns
            // them.
            string[] files = _fileSystemProvider.GetFiles(dir, "*.*", SearchOption.AllDirectories);
            // Length of the prefix to strip, including the separator, so stored paths are relative
            // to dir.
            int prefixLength = ((dir[dir.Length - 1] != Path.DirectorySeparatorChar) ? (dir.Length + 1) : dir.Length);
            // The usings close writer, then gzip, then file, so the gzip footer is written before
            // the archive size is read below.
            using (Stream output = _fileSystemProvider.OpenWrite(gzipFile))
            using (GZipStream resultStream = new GZipStream(output, CompressionMode.Compress))
            using (BinaryWriter writer = new BinaryWriter(resultStream))
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string relativePath = files[i].Substring(prefixLength);
                    contents.Add(relativePath);
                    CompressFile(dir, relativePath, writer);
                }
            }
            // Measures the compressed archive, not the total size of the staged files.
            long length = _fileSystemProvider.GetFileInfo(gzipFile).Length;
            // The archive is rejected above int.MaxValue bytes (about 2 GB).
            if (length > int.MaxValue)
            {
                // Both sizes are shown in gigabytes through ToGigabytes.
                throw new Exception(string.Format(Commands.StandaloneExport_TooBig_Body, ToGigabytes(length), ToGigabytes(int.MaxValue)));
            }
        }

        /// <summary>
        /// Record layout: int32 name byte count, UTF-16 name bytes, int64 content length, raw
        /// contents.
        /// </summary>
        internal void CompressFile(string dir, string relativePath, BinaryWriter writer)
        {
            // Two bytes per char copies the UTF-16 code units as they are; "a.txt" yields 10
            // bytes.
            byte[] nameBytes = new byte[relativePath.Length * 2];
            // Buffer.BlockCopy copies the char array's memory as it lies, so each UTF-16 code unit
            // is stored in the machine's byte order.
            Buffer.BlockCopy(relativePath.ToArray(), 0, nameBytes, 0, nameBytes.Length);
            // BinaryWriter writes this count as a 4-byte little-endian int, the byte count of the
            // name rather than its character count.
            writer.Write(nameBytes.Length);
            writer.Write(nameBytes);
            using Stream stream = _fileSystemProvider.OpenRead(Path.Combine(dir, relativePath));
            // An 8-byte length precedes the contents; reading Length needs a seekable stream from
            // OpenRead.
            writer.Write(stream.Length);
            // Writes through BaseStream, so the BinaryWriter must hold no buffered data before
            // this.
            stream.CopyTo(writer.BaseStream);
        }
    }
}
