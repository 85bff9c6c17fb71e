/*
 * Loads images into WPF bitmaps and converts them into packed byte buffers for
 * BitmapTextureSource. Images whose format is in the alpha list become four-byte BGRA32 and all
 * others three-byte BGR24, so later code sees only those two layouts.
 */
using Eltador.Cad.Materials;
using Eltador.UnitConversion;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PixelFormat = Eltador.Cad.Materials.PixelFormat;

namespace Eltador.Sketchup.Plugin.Export
{
	public static class BitmapTools
	{
		public static BitmapSource Load(Stream stream)
		{
			var result = new BitmapImage();
			result.BeginInit();

			result.StreamSource = stream;
			// OnLoad decodes the whole stream during EndInit, so callers may close the stream as
			// soon as Load returns.
			result.CacheOption = BitmapCacheOption.OnLoad;
			result.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;

			result.EndInit();

			return result;
		}

		public static (double width, double height) GetPhysicalSizeInMeters(BitmapSource bitmap)
		{
			// Pixels divided by dots per inch gives inches, e.g. 960 px at 96 DPI is 10 in, which
			// converts to 0.254 m.
			var widthInInches = bitmap.PixelWidth / bitmap.DpiX;
			var heightInInches = bitmap.PixelHeight / bitmap.DpiY;
			return (LengthUnitConverter.InchToMeter(widthInInches), LengthUnitConverter.InchToMeter(heightInInches));
		}

		public static BitmapTextureSource ToTextureSource(BitmapSource bitmap, string filenameHint)
		{
			var (bitmapBytes, pixelFormat) = ExtractBitmap(bitmap);
			return new BitmapTextureSource
			{
				Bitmap = bitmapBytes,
				PixelWidth = bitmap.PixelWidth,
				PixelHeight = bitmap.PixelHeight,
				PixelFormat = pixelFormat,
				FilenameHint = filenameHint
			};
		}

		private static (byte[], PixelFormat) ExtractBitmap(BitmapSource source)
		{
			if (AlphaMaskDetector.PixelFormatsWithAlpha.Contains(source.Format))
			{
				// Other alpha formats such as Rgba64 or Indexed8 are converted first, so the
				// buffer layout always matches BGRA32.
				if (source.Format != PixelFormats.Bgra32)
				{
					source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
				}

				var width = source.PixelWidth;
				var height = source.PixelHeight;

				var bitmapBytes = new byte[width * height * 4];
				// Rows are tightly packed: a 100 px wide image gives a 400-byte stride and a
				// buffer of 400 × height bytes.
				var stride = width * 4;

				source.CopyPixels(bitmapBytes, stride, 0);

				return (bitmapBytes, PixelFormat.BGRA32);
			}
			else
			{
				if (source.Format != PixelFormats.Bgr24)
				{
					source = new FormatConvertedBitmap(source, PixelFormats.Bgr24, null, 0);
				}

				var width = source.PixelWidth;
				var height = source.PixelHeight;

				var bitmapBytes = new byte[width * height * 3];
				// Three bytes per pixel with no padding, e.g. a 100 px row takes 300 bytes.
				var stride = width * 3;

				source.CopyPixels(bitmapBytes, stride, 0);

				return (bitmapBytes, PixelFormat.BGR24);
			}
		}
	}
}
