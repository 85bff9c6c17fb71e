/*
 * Decides whether an image carries a meaningful alpha channel, and can extract that channel as a
 * grayscale image. Images are read as WPF bitmaps and converted to Bgra32 when needed. Alpha
 * counts only when the format can hold it and the values are neither all 0 nor all 255.
 */
using Eltador.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Eltador.Materials.Textures
{
	public class AlphaMaskExtractor : IAlphaMaskExtractor
	{
		private readonly IImageLoader _imageLoader;
		private readonly ILogger _logger;
		private static readonly FilenameSanitizer FilenameSanitizer = new FilenameSanitizer("texture", ".png");
		private static readonly HashSet<string> ExtensionsForTransparentFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { ".png", ".tif", ".tiff", ".tga" };
		private static readonly PixelFormat[] PixelFormatsWithAlpha = {
			PixelFormats.Bgra32, PixelFormats.Pbgra32, PixelFormats.Prgba128Float, PixelFormats.Rgba128Float,
			PixelFormats.Rgba64, PixelFormats.Indexed8, PixelFormats.Indexed4 };

		public AlphaMaskExtractor(IImageLoader imageLoader, ILogger logger)
		{
			_imageLoader = imageLoader;
			_logger = logger;
		}

		/// <summary>
		/// A null or empty name returns false without loading. Load or decode errors are logged and
		/// also give false.
		/// </summary>
		public bool HasAlphaChannel(string filename)
		{
			if (string.IsNullOrEmpty(filename))
			{
				return false;
			}

			try
			{
				var source = _imageLoader.LoadImage(filename);
				return HasAlphaChannel(source);
			}
			catch (Exception e)
			{
				_logger.LogException(e, "Could not load image file " + filename);
			}

			return false;
		}

		/// <summary>
		/// Judges only by extension, compared case-insensitively, and never reads the file's
		/// contents.
		/// </summary>
		public bool CanHaveAlphaMask(string filename)
		{
			string extension = Path.GetExtension(FilenameSanitizer.GetFilenameWithoutPathOrDefault(filename));
			return extension != null && ExtensionsForTransparentFiles.Contains(extension);
		}

		public bool HasAlphaChannel(BitmapSource source)
		{
			if (PixelFormatsWithAlpha.Contains(source.Format))
			{
				var alpha = ExtractAlphaChannel(source);
				// For example, alpha [0,255] or all 128 gives true, while all 0 or all 255 gives
				// false.
				if (alpha.Any(a => a != 0) && alpha.Any(a => a != 255))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null when there is no meaningful alpha. The Gray8 target uses a stride of width
		/// because it has one byte per pixel, and it keeps the source's DPI.
		/// </summary>
		public BitmapSource ExtractAlphaChannelImage(BitmapSource source)
		{
			if (!HasAlphaChannel(source))
			{
				return null;
			}

			int width = source.PixelWidth;
			int height = source.PixelHeight;

			var alphaBytes = ExtractAlphaChannel(source);

			var target = new WriteableBitmap(width, height, source.DpiX, source.DpiY, PixelFormats.Gray8, null);
			target.WritePixels(new Int32Rect(0, 0, width, height), alphaBytes, width, 0);
			target.Freeze();
			return target;
		}

		private byte[] ExtractAlphaChannel(BitmapSource source)
		{
			if (source.Format != PixelFormats.Bgra32)
			{
				source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
			}

			int width = source.PixelWidth;
			int height = source.PixelHeight;

			// The least significant byte is the first one in memory and contains blue, then green, then red, and finally alpha.
			var alphaPixels = new uint[width * height];
			var rowSizeBytes = 4 * width;
			source.CopyPixels(alphaPixels, rowSizeBytes, 0);
			// Byte 3 of each pixel's bytes is its alpha, given that layout.
			return Array.ConvertAll(alphaPixels, x => BitConverter.GetBytes(x)[3]);
		}
	}
}
