/*
 * Decides whether a texture carries an alpha channel. Bitmap textures are judged by their declared
 * pixel format. File-based textures are opened through the injected file system provider and
 * decoded with BitmapTools.Load. Their decoded WPF format is then matched against
 * PixelFormatsWithAlpha.
 */
using Eltador.Cad.Materials;
using Eltador.FileSystem;
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Eltador.Sketchup.Plugin.Export
{
	public class AlphaMaskDetector : IAlphaMaskDetector
	{
		/// <summary>
		/// WPF formats counted as having alpha. BitmapTools.ExtractBitmap also uses this list to
		/// choose between BGRA32 and BGR24 output.
		/// </summary>
		internal static readonly System.Windows.Media.PixelFormat[] PixelFormatsWithAlpha = { PixelFormats.Bgra32, PixelFormats.Pbgra32, PixelFormats.Prgba128Float, PixelFormats.Rgba128Float, PixelFormats.Rgba64, PixelFormats.Indexed8, PixelFormats.Indexed4 };
		private readonly IFileSystemProvider _fileSystemProvider;
		private readonly ILogger _logger;

		public AlphaMaskDetector(IFileSystemProvider fileSystemProvider, ILogger logger)
		{
			_fileSystemProvider = fileSystemProvider;
			_logger = logger;
		}

		public bool HasAlphaChannel(TextureSource texture)
		{
			switch (texture)
			{
				case null:
					return false;
				// Only BGRA32 and RGBA32 report alpha, and any other enum value throws instead of
				// returning false.
				case BitmapTextureSource bitmapTextureSource:
					return bitmapTextureSource.PixelFormat switch
					{
						Eltador.Cad.Materials.PixelFormat.BGR24 => false,
						Eltador.Cad.Materials.PixelFormat.BGRA32 => true,
						Eltador.Cad.Materials.PixelFormat.RGB24 => false,
						Eltador.Cad.Materials.PixelFormat.Gray8 => false,
						Eltador.Cad.Materials.PixelFormat.RGBA32 => true,
						_ => throw new ArgumentOutOfRangeException(nameof(texture), $"Invalid {nameof(Eltador.Cad.Materials.PixelFormat)}: {bitmapTextureSource.PixelFormat}"),
					};
				case FilepathTextureSource filepathTextureSource:
					// Any failure to open or decode the file is logged and treated as no alpha, so
					// a missing texture file does not abort the caller.
					try
					{
						var image = LoadImage(filepathTextureSource.Filepath);
						return HasAlphaChannel(image);
					}
					catch (Exception e)
					{
						_logger.LogException(e, $"Could not load image file {filepathTextureSource.Filepath}");
						return false;
					}
				// Texture source subtypes other than bitmap and file path throw.
				default:
					throw new ArgumentOutOfRangeException(nameof(texture));
			}
		}

		private bool HasAlphaChannel(BitmapSource source)
			=> PixelFormatsWithAlpha.Contains(source.Format);

		private BitmapSource LoadImage(string filepath)
		{
			// The stream can be disposed on return because Load uses BitmapCacheOption.OnLoad,
			// which reads all pixels during EndInit.
			using var stream = _fileSystemProvider.OpenRead(filepath);
			return BitmapTools.Load(stream);
		}
	}
}
