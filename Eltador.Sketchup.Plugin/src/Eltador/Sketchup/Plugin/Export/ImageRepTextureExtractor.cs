/*
 * Copies a SketchUp texture's image representation into a BitmapTextureSource. It maps 24 and 32
 * bits per pixel to BGR24 and BGRA32 and strips row padding so the rows end up tightly packed.
 */
using Eltador.Cad.Materials;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;

namespace Eltador.Sketchup.Plugin.Export
{
	public class ImageRepTextureExtractor : ISketchupTextureExtractor
	{
		public BitmapTextureSource ExtractTexture(ITexture texture)
		{
			var imageRep = texture.ImageRep(true);

			var bitsPerPixel = imageRep.BitsPerPixel;
			var pixelFormat = bitsPerPixel switch
			{
				24 => PixelFormat.BGR24,
				32 => PixelFormat.BGRA32,
				_ => throw new ArgumentOutOfRangeException(nameof(texture), $"Invalid bits per pixel: {bitsPerPixel}")
			};

			var data = imageRep.GetData();
			var stride = imageRep.RowPadding;
			var height = imageRep.Height;
			var width = imageRep.Width;
			// bitsPerPixel / 8 is the byte count per pixel, 3 or 4.
			data = RemoveRowPadding(data, bitsPerPixel / 8, width, height, stride);

			return new BitmapTextureSource
			{
				PixelFormat = pixelFormat,
				Bitmap = data,
				FilenameHint = texture.FileName,
				PixelHeight = height,
				PixelWidth = width
			};
		}

		private byte[] RemoveRowPadding(byte[] data, int bytesPerPixel, int width, int height, int padding)
		{
			if (padding == 0)
				return data;

			var oldStride = bytesPerPixel * width;
			// Source rows hold the pixel bytes plus the padding, e.g. width 3 at 3 bytes with 3
			// padding bytes reads 12-byte rows at 0, 12, 24 and writes them 9 bytes apart.
			var newStride = oldStride + padding;

			var newData = new byte[oldStride * height];

			for (var i = 0; i < height; i++)
			{
				Array.Copy(data, newStride * i, newData, oldStride * i, oldStride);
			}

			return newData;
		}
	}
}
