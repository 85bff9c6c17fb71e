/*
 * Holds a light and a dark icon image, each loaded once from the resources directory. It returns
 * the light image only for the light theme and the dark one for any other theme. Each file is
 * decoded, its pixels are copied and it is rebuilt at 96 DPI. A load failure is logged and
 * replaced by a transparent placeholder, so creating the button continues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;
using Eltador.IO;

namespace Eltador.Revit.Plugin.UserInterface
{
    public class ThemedBitmapSource
    {
        private readonly BitmapSource _lightModeBitmapSource;
        private readonly BitmapSource _darkModeBitmapSource;

        public BitmapSource GetBitmapSource(UITheme uiTheme)
            => uiTheme == UITheme.Light
                ? _lightModeBitmapSource
                : _darkModeBitmapSource;

        public ThemedBitmapSource(ISpecialPaths specialPaths, IconFilename iconFilename, ILogger logger)
        {
            _lightModeBitmapSource = CreateBitmapSource(
                specialPaths, iconFilename.LightModeFilename, logger
            );

            _darkModeBitmapSource = CreateBitmapSource(
                specialPaths, iconFilename.DarkModeFilename, logger
            );
        }

        private static BitmapSource CreateBitmapSource(ISpecialPaths specialPaths, string imageFilename, ILogger logger)
        {
            var uri = new Uri(Path.Combine(specialPaths.ResourcesDirectory, imageFilename), UriKind.Absolute);
            try
            {
                var source = new BitmapImage(uri);

                // Bytes per row are the bits per pixel rounded up to whole bytes, times the width.
                // For example, 32 bits per pixel at 16 pixels wide gives 4 * 16 = 64 bytes.
                // Formats under 8 bits get one byte per pixel, which is more than they need but
                // still a valid stride.
                var stride = (source.Format.BitsPerPixel + 7) / 8 * source.PixelWidth;
                var pixels = new byte[stride * source.PixelHeight];

                source.CopyPixels(pixels, stride, 0);

                // Rebuilding at 96 DPI makes the image's size in device-independent units equal
                // its pixel size, whatever DPI the file declares.
                return BitmapSource.Create(
                    source.PixelWidth, source.PixelHeight,
                    96.0, 96.0,
                    source.Format, source.Palette,
                    pixels, stride
                );
            }
            catch (Exception exception)
            {
                logger.LogException(exception, "Could not load image file '" + imageFilename + "'.", LogLevel.Error);

                // Default to a transparent 2x2 image
                return BitmapSource.Create(
                    2, 2, 96.0, 96.0,
                    PixelFormats.Indexed1, new BitmapPalette(new List<Color> { Colors.Transparent }),
                    new byte[] { 0, 0, 0, 0 }, 1
                );
            }
        }
    }
}
