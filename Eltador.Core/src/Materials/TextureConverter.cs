/*
 * Turns a CAD texture description into renderer TextureSlotParams: transformation, brightness,
 * inversion, channel source and a file path. File-path sources are used as given. Embedded file
 * content and raw bitmaps are first written to the texture cache, and the cached path is used. Raw
 * bitmaps go through a WPF bitmap so they can be encoded in a file format that suits their pixel
 * layout.
 */
using Eltador.Cad.Materials;
using Eltador.ExtensionMethods;
using Eltador.IO;
using Eltador.RendererApi;
using GlmSharp;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Eltador.Materials
{
	public class TextureConverter
	{
		private readonly ITextureCache _textureCache;

		public TextureConverter(ITextureCache textureCache)
		{
			_textureCache = textureCache;
		}

		public TextureSlotParams Convert(Cad.Materials.Texture texture, mat3 defaultTransformation)
		{
			var textureParams = TextureSlotParams.Default;
			// The texture's own transformation is converted to float. Otherwise the caller's
			// default is used, which ExportMaterialCreator sets to identity for albedo and to the
			// diffuse transform for other slots.
			if (texture.Transformation is ExplicitTransformation explicitTransformation)
			{
				textureParams.Transformation = explicitTransformation.Transformation.ToFloatMat3();
			}
			else
			{
				textureParams.Transformation = defaultTransformation;
			}

			textureParams.Brightness = (float)texture.Brightness;
			textureParams.IsInverted = texture.IsInverted;
			// A null slot is treated as SlotSource.Default before the name-based mapping.
			textureParams.Source = Convert(texture.Slot ?? SlotSource.Default);

			if (texture is ImageTexture imageTexture)
			{
				if (imageTexture.ImageSource is FilepathTextureSource filepathTextureSource)
				{
					textureParams.File = filepathTextureSource.Filepath;
				}
				else if (imageTexture.ImageSource is FileContentTextureSource fileContentTextureSource)
				{
					var cachedFile = _textureCache.Write(fileContentTextureSource.Content,
						fileContentTextureSource.FilenameHint, fileContentTextureSource.ImageType.ToFileExtension());
					textureParams.File = cachedFile;
				}
				else if (imageTexture.ImageSource is BitmapTextureSource bitmapTexture)
				{
					// ToBitmapSource returns null for zero width or height; such a texture leaves
					// the slot without a file.
					var bitmapSource = ToBitmapSource(bitmapTexture);
					if (bitmapSource != null)
					{
						// The file format follows the pixel format, and the encoded bytes are
						// cached under that format's extension.
						var fileFormat = BitmapTools.GetFileFormatForPixelFormat(bitmapSource.Format);
						var content = bitmapSource.ToByteArrayAccordingToExtension(fileFormat.Extension);
						var path = _textureCache.Write(content, bitmapTexture.FilenameHint, fileFormat.Extension);
						textureParams.File = path;
					}
				}
			}

			// Only file-path video sources set a file. Other sources leave File as
			// TextureSlotParams.Default has it.
			if (texture is VideoTexture videoTexture)
			{
				var source = videoTexture.VideoSource;
				if (source is FilepathTextureSource filepathTextureSource)
				{
					textureParams.File = source.Filepath;
				}
			}

			return textureParams;
		}

		/// <summary>
		/// Produces a frozen 96-DPI WriteableBitmap. Pixel formats outside the switch throw
		/// ArgumentException.
		/// </summary>
		public static BitmapSource ToBitmapSource(BitmapTextureSource texture)
		{
			if (texture.PixelHeight == 0 || texture.PixelWidth == 0)
			{
				return null;
			}

			System.Windows.Media.PixelFormat format;
			var pixels = texture.Bitmap;
			switch (texture.PixelFormat)
			{
				case Cad.Materials.PixelFormat.Gray8:
					format = PixelFormats.Gray8;
					break;
				case Cad.Materials.PixelFormat.RGB24:
					format = PixelFormats.Rgb24;
					break;
				case Cad.Materials.PixelFormat.BGR24:
					format = PixelFormats.Bgr24;
					break;
				case Cad.Materials.PixelFormat.RGBA32:
					// The channels are swapped in a copy, so the caller's buffer keeps its RGBA
					// order and converting the same texture twice gives the same colours.
					pixels = (byte[])texture.Bitmap.Clone();
					ConvertRgbaToBgra(pixels);
					format = PixelFormats.Bgra32;
					break;
				case Cad.Materials.PixelFormat.BGRA32:
					format = PixelFormats.Bgra32;
					break;
				default:
					throw new ArgumentException("PixelFormat not supported", nameof(texture));
			}

			// Masks.Count is the channel count, which equals bytes per pixel for these 8-bit
			// formats. For example, a 100-pixel-wide RGB24 image has 3 channels and a stride of
			// 300. Rows must be tightly packed in the buffer.
			var bitsPerPixel = format.Masks.Count;
			var stride = texture.PixelWidth * bitsPerPixel; // width * pixel

			WriteableBitmap bitmap = new WriteableBitmap(texture.PixelWidth, texture.PixelHeight, 96, 96, format, null);
			bitmap.WritePixels(new Int32Rect(0, 0, texture.PixelWidth, texture.PixelHeight), pixels, stride, 0);
			// Freezing makes the bitmap read-only, so it can be used from other threads.
			bitmap.Freeze();

			return bitmap;
		}

		/// <summary>
		/// Swaps bytes 0 and 2 of each 4-byte pixel in place, leaving green and alpha alone;
		/// [10,20,30,255] becomes [30,20,10,255]. The buffer length is expected to be a multiple of
		/// 4.
		/// </summary>
		internal static void ConvertRgbaToBgra(byte[] buffer)
		{
			for (var i = 0; i < buffer.Length; i += 4)
			{
				var temp = buffer[i + 0];
				buffer[i + 0] = buffer[i + 2];
				buffer[i + 2] = temp;
			}
		}

		/// <summary>
		/// Matching goes by member name, so a CAD slot maps only when a renderer member has the
		/// same name. Any other name gives Solid.
		/// </summary>
		private static TextureSlotParams.SlotSource Convert(Cad.Materials.SlotSource textureSlot)
		{
			TextureSlotParams.SlotSource valueToConvert;
			switch (textureSlot.ToString())
			{
				case nameof(TextureSlotParams.SlotSource.Mask): valueToConvert = TextureSlotParams.SlotSource.Mask; break;
				case nameof(TextureSlotParams.SlotSource.Normal): valueToConvert = TextureSlotParams.SlotSource.Normal; break;
				case nameof(TextureSlotParams.SlotSource.Diffuse): valueToConvert = TextureSlotParams.SlotSource.Diffuse; break;
				case nameof(TextureSlotParams.SlotSource.Reflective): valueToConvert = TextureSlotParams.SlotSource.Reflective; break;
				case nameof(TextureSlotParams.SlotSource.Displacement): valueToConvert = TextureSlotParams.SlotSource.Displacement; break;
				case nameof(TextureSlotParams.SlotSource.Brightness): valueToConvert = TextureSlotParams.SlotSource.Brightness; break;
				default: valueToConvert = TextureSlotParams.SlotSource.Solid; break;
			}
			return valueToConvert;
		}
	}
}
