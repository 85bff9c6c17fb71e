/*
 * Produces bump texture sources from files or existing slots. Files that fail to load get the
 * fallback image and are marked non-embedded. Loaded files go through the bump map type detector,
 * and those reported as NORMAL are converted to grayscale before wrapping. Slot sources are
 * converted to grayscale without any detection.
 */
using Eltador.IO;
using Eltador.Materials.Textures;
using BitmapTools = Eltador.IO.BitmapTools;
using Eltador.RendererApi;

namespace Eltador.Gui.Materials.Textures.TextureSourceProvider
{
	public class BumpTextureSourceProvider : ITextureSourceProvider
	{
		private readonly IFallbackImageProvider _imageProvider;
		private readonly IImageLoader _imageLoader;
		private readonly IBumpMapTypeDetector _bumpMapTypeDetector;

		public BumpTextureSourceProvider(
			IFallbackImageProvider imageProvider,
			IImageLoader imageLoader,
			IBumpMapTypeDetector bumpMapTypeDetector)
		{
			_imageProvider = imageProvider;
			_imageLoader = imageLoader;
			_bumpMapTypeDetector = bumpMapTypeDetector;
		}

		public TextureSource GetSourceFromFile(string sourceFile, bool isEmbedded)
		{
			if (!_imageLoader.TryLoadImage(sourceFile, out var bitmapSource))
			{
				var grayScaleBitmap = _imageProvider.LoadFallbackImage();
				return new TextureSource(sourceFile, grayScaleBitmap, false);
			}

			// Detection is run on the file path, not on the loaded bitmap; any kind other than
			// NORMAL keeps the loaded image as it is.
			if (_bumpMapTypeDetector.DetectBumpMapType(sourceFile) == BumpMapKind.NORMAL)
			{
				bitmapSource = BitmapTools.ConvertToGrayScale(bitmapSource);
			}

			return new TextureSource(sourceFile, bitmapSource, isEmbedded);
		}

		public TextureSource GetSourceFromTextureSlot(TextureSlotBase sourceSlot)
		{
			// A slot with no original image returns TextureSource.Empty before any conversion is
			// attempted.
			if (sourceSlot.OriginalImage == null)
			{
				return TextureSource.Empty;
			}

			// No detector call happens here, so a slot image is converted to grayscale whatever
			// kind of bump map it is.
			var result = BitmapTools.ConvertToGrayScale(sourceSlot.OriginalImage);
			return new TextureSource(sourceSlot.FilePath, result, sourceSlot.IsEmbedded);
		}
	}
}
