/*
 * Builds the texture source for an albedo slot, either from a file path or from an existing
 * texture slot. File sources go through the image loader, and the fallback image replaces anything
 * that fails to load. Video files are first swapped for a generated thumbnail when one can be
 * made. The embedded flag is kept only when the file actually loaded, and video sources are never
 * marked embedded.
 */
using System.Windows.Media.Imaging;
using Eltador.IO;
using Eltador.Materials.Textures;

namespace Eltador.Gui.Materials.Textures.TextureSourceProvider
{
	public class AlbedoTextureSourceProvider : ITextureSourceProvider
	{
		private readonly IFallbackImageProvider _imageProvider;
		private readonly IImageLoader _imageLoader;
		private readonly IVideoTextureHandler _videoTextureHandler;

		public AlbedoTextureSourceProvider(
			IFallbackImageProvider imageProvider,
			IImageLoader imageLoader,
			IVideoTextureHandler videoTextureHandler)
		{
			_imageProvider = imageProvider;
			_imageLoader = imageLoader;
			_videoTextureHandler = videoTextureHandler;
		}

		public TextureSource GetSourceFromFile(string sourceFile, bool isEmbedded)
		{
			if (sourceFile.IsVideoTextureFile())
			{
				string textureFile = sourceFile;
				if (_videoTextureHandler.TryGenerateVideoThumbnail(sourceFile, out string thumbnailFile))
				{
					textureFile = thumbnailFile;
				}

				// The load result is ignored here: whether the thumbnail or the raw video path was
				// tried, the source records the original video path and is created non-embedded.
				TryLoadBitmapSourceOrFallback(textureFile, out BitmapSource bitmapSource);
				return new TextureSource(sourceFile, bitmapSource, false);
			}

			bool fileExists = TryLoadBitmapSourceOrFallback(sourceFile, out BitmapSource bm);
			// For example, with isEmbedded true and a failed load, the source holds the fallback
			// bitmap and is created with embedded false.
			return new TextureSource(sourceFile, bm, isEmbedded && fileExists);
		}

		/// <summary>
		/// Returns true only when the loader succeeds; otherwise the out value is replaced by the
		/// fallback image, so callers get the fallback instead of the loader's output.
		/// </summary>
		private bool TryLoadBitmapSourceOrFallback(
			string file,
			out BitmapSource bitmapSource)
		{
			if (_imageLoader.TryLoadImage(file, out bitmapSource))
			{
				return true;
			}

			bitmapSource = _imageProvider.LoadFallbackImage();
			return false;
		}

		public TextureSource GetSourceFromTextureSlot(TextureSlotBase sourceSlot)
		{
			// A slot without an original image yields TextureSource.Empty rather than a source
			// holding a null bitmap.
			if (sourceSlot.OriginalImage == null)
			{
				return TextureSource.Empty;
			}

			// The albedo slot image is passed on unchanged, with no grayscale or alpha processing.
			return new TextureSource(sourceSlot.FilePath, sourceSlot.OriginalImage, sourceSlot.IsEmbedded);
		}
	}
}
