/*
 * Decodes image files or byte arrays into frozen WPF BitmapSource objects, with file access going
 * through IFileSystemProvider. TryLoad reports a missing file or a decoding error by logging and
 * returning false, while TryGetPixelFormat decodes in memory only to read the pixel format.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Eltador.Archicad.Plugin.FileSystem;
using Eltador.FileSystem;

namespace Eltador.Archicad.Plugin.Materials.Textures;

public class BitmapTools
{
    public BitmapTools(IFileSystemProvider fileSystemProvider, ILogger logger)
    {
        _fileSystemProvider = fileSystemProvider;
        _logger = logger;
    }

    public bool TryLoad(PathString filePath, out BitmapSource? bitmap)
    {
        bitmap = null;
        try
        {
            if (!_fileSystemProvider.Exists(filePath))
            {
                _logger.LogError($"Bitmap image file {filePath} does not exist.");
                return false;
            }

            // BitmapCacheOption.OnLoad makes EndInit read the whole stream, so disposing it at the
            // end of scope leaves the bitmap usable.
            using var stream = _fileSystemProvider.OpenRead(filePath);
            bitmap = Load(stream);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, $"Could not load bitmap image file {filePath}");
            return false;
        }

        return bitmap != null;
    }

    public static bool TryGetPixelFormat(byte[] content, out PixelFormat? pixelFormat)
    {
        // There is no exception handling here, so a decoding error throws instead of returning
        // false.
        pixelFormat = Load(new MemoryStream(content))?.Format;
        return pixelFormat.HasValue;
    }

    private static BitmapSource Load(Stream stream)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.StreamSource = stream;
        image.CacheOption = BitmapCacheOption.OnLoad;
        // PreservePixelFormat keeps the file's own format, which is the value TryGetPixelFormat
        // reports; IgnoreColorProfile skips embedded color profiles.
        image.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
        image.EndInit();
        // Freezing makes the bitmap read-only and usable from other threads.
        image.Freeze();
        return image;
    }

    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ILogger _logger;
}
