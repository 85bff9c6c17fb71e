/*
 * Derives mask images for material slots. A loaded image is first handed to the alpha mask
 * extractor. When the extractor returns a bitmap, that alpha image becomes the mask; when it
 * returns null, the whole image is converted to grayscale instead. Load failures produce the
 * fallback image with the embedded flag cleared, and the slot path applies the same
 * extract-then-grayscale order to the slot's original image.
 */
using System.Windows.Media.Imaging;
using Eltador.IO;
using Eltador.Materials.Textures;
using BitmapTools = Eltador.IO.BitmapTools;

namespace Eltador.Gui.Materials.Textures.TextureSourceProvider
{
	public class MaskTextureSourceProvider : ITextureSourceProvider
	{
		private readonly IFallbackImageProvider _imageProvider;
		private readonly IImageLoader _imageLoader;
		private readonly IAlphaMaskExtractor _alphaMaskExtractor;

		public MaskTextureSourceProvider(
			IFallbackImageProvider imageProvider,
			IImageLoader imageLoader,
			IAlphaMaskExtractor alphaMaskExtractor)
		{
			_imageProvider = imageProvider;
			_imageLoader = imageLoader;
			_alphaMaskExtractor = alphaMaskExtractor;
		}

		public TextureSource GetSourceFromFile(string sourceFile, bool isEmbedded)
		{
			// On a failed load the fallback image is returned as it is, with no extraction or
			// grayscale step, and embedded is forced to false.
			if (!_imageLoader.TryLoadImage(sourceFile, out BitmapSource bitmapSource))
			{
				var grayScaleBitmap = _imageProvider.LoadFallbackImage();
				return new TextureSource(sourceFile, grayScaleBitmap, false);
			}

			// A null result from the extractor is what sends the image down the grayscale path
			// below.
			var alphaBitmap = _alphaMaskExtractor.ExtractAlphaChannelImage(bitmapSource);

			if (alphaBitmap != null)
			{
				return new TextureSource(sourceFile, alphaBitmap, isEmbedded);
			}

			// The grayscale copy is made from the loaded image, not from any extractor output.
			var grayScaleResultBitmap = BitmapTools.ConvertToGrayScale(bitmapSource);
			return new TextureSource(sourceFile, grayScaleResultBitmap, isEmbedded);
		}

		public TextureSource GetSourceFromTextureSlot(TextureSlotBase sourceSlot)
		{
			// With no original image there is nothing to extract from, so TextureSource.Empty is
			// returned.
			if (sourceSlot.OriginalImage == null)
			{
				return TextureSource.Empty;
			}

			// As with files, a null extractor result falls back to the grayscale conversion.
			BitmapSource result = _alphaMaskExtractor.ExtractAlphaChannelImage(sourceSlot.OriginalImage)
				?? BitmapTools.ConvertToGrayScale(sourceSlot.OriginalImage);
			return new TextureSource(sourceSlot.FilePath, result, sourceSlot.IsEmbedded);
		}
	}
}
