using System;
using System.Windows.Media.Imaging;
using Eltador.FileSystem;

namespace Eltador.IO
{
    /// <summary>
    /// Loads image files fully into memory, so the file is not kept open.
    /// </summary>
    public class ImageLoader : IImageLoader
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        public ImageLoader(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        public BitmapSource LoadImage(string filepath)
        {
            return BitmapTools.Load(_fileSystemProvider.ReadAllBytes(filepath));
        }

        public bool TryLoadImage(string filepath, out BitmapSource image)
        {
            try
            {
                image = LoadImage(filepath);
                return true;
            }
            catch (Exception exception)
            {
                _logger.LogException(exception, $"Could not load image '{filepath}'", LogLevel.Warning);
                image = null;
                return false;
            }
        }
    }
}
