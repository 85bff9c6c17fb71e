using System;
using System.IO;
using Eltador.Renderer;

namespace Eltador.EltadorSettings.Observable
{
    /// <summary>
    /// Copies a file that a setting names (skybox, loading screen, UI overlay, icon) to where the
    /// renderer loads it from.
    /// </summary>
    public class FileToRendererCopier
    {
        private readonly IEltadorFileSystemProvider _eltadorFileSystemProvider;
        private readonly ILogger _logger;

        public FileToRendererCopier(IEltadorFileSystemProvider eltadorFileSystemProvider, ILogger logger)
        {
            _eltadorFileSystemProvider = eltadorFileSystemProvider;
            _logger = logger;
        }

        /// <summary>
        /// False when the file could not be copied; <paramref name="copiedFilePath"/> is then null.
        /// </summary>
        public bool TryCopyFile(string filePath, SettingsFileType fileType, out string copiedFilePath)
        {
            try
            {
                copiedFilePath = _eltadorFileSystemProvider.CopyFileToEltador(filePath, fileType);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                _logger.LogException(exception);
                copiedFilePath = null;
                return false;
            }
        }
    }
}
