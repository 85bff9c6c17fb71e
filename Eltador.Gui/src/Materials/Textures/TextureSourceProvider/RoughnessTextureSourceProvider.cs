/*
 * Supplies roughness textures as grayscale images, using only the image loader and the fallback
 * provider. Loaded files and slot images are both converted with BitmapTools.ConvertToGrayScale. A
 * failed load returns the fallback image unconverted and marked non-embedded, and a slot with no
 * original image yields TextureSource.Empty.
 */
using Eltador.IO;
using Eltador.Materials.Textures;
using BitmapTools = Eltador.IO.BitmapTools;

namespace Eltador.Gui.Materials.Textures.TextureSourceProvider
{
	public class RoughnessTextureSourceProvider : ITextureSourceProvider
	{
		private readonly IFallbackImageProvider _imageProvider;
		private readonly IImageLoader _imageLoader;

		public RoughnessTextureSourceProvider(
			IFallbackImageProvider imageProvider,
			IImageLoader imageLoader)
		{
			_imageProvider = imageProvider;
			_imageLoader = imageLoader;
		}

		public TextureSource GetSourceFromFile(string sourceFile, bool isEmbedded)
		{
			if (!_imageLoader.TryLoadImage(sourceFile, out var bitmapSource))
			{
				// The fallback is used as given, without the grayscale conversion applied to
				// loaded images.
				var grayScaleBitmap = _imageProvider.LoadFallbackImage();
				return new TextureSource(sourceFile, grayScaleBitmap, false);
			}

			var result = BitmapTools.ConvertToGrayScale(bitmapSource);
			return new TextureSource(sourceFile, result, isEmbedded);
		}

		public TextureSource GetSourceFromTextureSlot(TextureSlotBase sourceSlot)
		{
			if (sourceSlot.OriginalImage == null)
			{
				return TextureSource.Empty;
			}

			// The slot's file path and embedded flag are carried over; only the bitmap is replaced
			// by its grayscale version.
			var result = BitmapTools.ConvertToGrayScale(sourceSlot.OriginalImage);
			return new TextureSource(sourceSlot.FilePath, result, sourceSlot.IsEmbedded);
		}
	}
}
