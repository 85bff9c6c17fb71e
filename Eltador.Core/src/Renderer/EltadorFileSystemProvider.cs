using System.IO;
using Eltador.EltadorSettings;
using Eltador.FileSystem;

namespace Eltador.Renderer
{
    /// <summary>
    /// Copies files that the renderer loads (skybox, loading screen, UI overlay, icon) into a
    /// folder of the temporary directory, one sub folder per file type.
    /// </summary>
    public class EltadorFileSystemProvider : IEltadorFileSystemProvider
    {
        private readonly IFileSystemProvider _fileSystemProvider;

        public EltadorFileSystemProvider(IFileSystemProvider fileSystemProvider)
        {
            _fileSystemProvider = fileSystemProvider;
        }

        public string CopyFileToEltador(string filePath, SettingsFileType fileType)
        {
            var targetDirectory = Path.Combine(TempPath.GetTempPath(), "RendererFiles", fileType.ToString());
            _fileSystemProvider.CreateDirectory(targetDirectory);

            var targetPath = Path.Combine(targetDirectory, Path.GetFileName(filePath));
            _fileSystemProvider.Copy(filePath, targetPath, true);
            return targetPath;
        }
    }
}
