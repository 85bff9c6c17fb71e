/*
 * Decodes an image into a raw 32-bit BGRA pixel buffer with its size, recolors such buffers, and
 * turns them into frozen WPF bitmaps. SetupBitmapData produces the BitmapData that ShadeDiffuse
 * and TintSpecular take. Each of those two clones the buffer first, so the caller's pixels stay
 * unchanged, then rewrites the copy's 4-byte pixels in place and hands the result to
 * CreateBitmapFromBitmapData. All of them assume 4 bytes per pixel in B, G, R, A order with rows
 * packed at Width * 4 bytes.
 */
using System.IO;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Eltador.Materials
{
   public static class BitmapHelper
   {
      public static BitmapSource ShadeDiffuse(BitmapData bitmapData, Color color, CancellationToken cancellationToken = default)
      {
         // The 255 divisor turns each tint channel into a factor from 0 to 1; for example, a color
         // R of 128 gives r of about 0.502.
         const float divisor = byte.MaxValue;

         float b = color.B / divisor;
         float g = color.G / divisor;
         float r = color.R / divisor;

         // BitmapData is a struct, but its array is shared by copies, so only a cloned array can
         // be edited without changing the caller's pixels.
         bitmapData = bitmapData.Clone();

         // The i + 3 bound stops before a trailing partial pixel, so leftover bytes past the last
         // multiple of 4 are left untouched.
         for (var i = 0; i + 3 < bitmapData.PixelBuffer.Length; i += 4)
         {
            // Cancellation is checked once per pixel and throws OperationCanceledException
            // mid-buffer; the clone is then simply dropped.
            cancellationToken.ThrowIfCancellationRequested();

            // Alpha is computed from the channels before they are multiplied below, so the order
            // of these two steps matters. Fully transparent pixels keep alpha 0. Other pixels get
            // 255 minus the B, G, R average, so dark pixels turn opaque and white ones clear. For
            // example, 60, 90, 120 average to 90, giving alpha 165.
            if (bitmapData.PixelBuffer[i + 3] > 0x00)
            {
               var luminance = (bitmapData.PixelBuffer[i + 0] + bitmapData.PixelBuffer[i + 1] + bitmapData.PixelBuffer[i + 2]) / 3f;

               bitmapData.PixelBuffer[i + 3] = (byte)(divisor - luminance);
            }

            // Multiplying by a factor of at most 1 darkens toward the tint and cannot overflow a
            // byte; for example, 200 * 0.502 = 100.4, which is truncated to 100.
            bitmapData.PixelBuffer[i + 0] = (byte)(bitmapData.PixelBuffer[i + 0] * b);
            bitmapData.PixelBuffer[i + 1] = (byte)(bitmapData.PixelBuffer[i + 1] * g);
            bitmapData.PixelBuffer[i + 2] = (byte)(bitmapData.PixelBuffer[i + 2] * r);
         }

         return CreateBitmapFromBitmapData(new BitmapData(bitmapData.Width, bitmapData.Height, bitmapData.PixelBuffer));
      }

      public static BitmapData SetupBitmapData(Stream sourceStream)
      {
         var bitmapFrame = BitmapDecoder.Create(sourceStream,
                                                BitmapCreateOptions.None,
                                                BitmapCacheOption.None).Frames[0];

         // The frame is converted to 32-bit BGRA first.
         // CreateBitmapFromBitmapData later assumes 4 bytes per pixel.
         var convertedFrame = new FormatConvertedBitmap(bitmapFrame, PixelFormats.Bgra32, null, 0);
         // Bgra32 has 32 bits per pixel, so the stride is width * 4, and the buffer holds stride *
         // height bytes with no padding.
         var stride = convertedFrame.PixelWidth * (convertedFrame.Format.BitsPerPixel / 8);
         var pixelBuffer = new byte[stride * convertedFrame.PixelHeight];
         convertedFrame.CopyPixels(pixelBuffer, stride, 0);

         // Width and height come from the original frame; format conversion keeps the pixel
         // dimensions, so they match the buffer.
         return new BitmapData(bitmapFrame.PixelWidth, bitmapFrame.PixelHeight, pixelBuffer);
      }

      public static BitmapSource CreateBitmapFromBitmapData(BitmapData bitmapData)
      {
         // This is 96 DPI, and the Width * 4 stride matches the packing that SetupBitmapData uses.
         var bitmap = BitmapSource.Create(bitmapData.Width, bitmapData.Height, 96, 96, PixelFormats.Bgra32, null, bitmapData.PixelBuffer, bitmapData.Width * 4);
         // Freezing makes the bitmap read-only and usable from threads other than the one that
         // created it.
         bitmap.Freeze();
         return bitmap;
      }

      public static BitmapSource TintSpecular(BitmapData bitmapData, Color color, CancellationToken cancellationToken = default)
      {
         const float divisor = byte.MaxValue;

         var b = color.B / divisor;
         var g = color.G / divisor;
         var r = color.R / divisor;

         bitmapData = bitmapData.Clone();

         for (var i = 0; i + 3 < bitmapData.PixelBuffer.Length; i += 4)
         {
            cancellationToken.ThrowIfCancellationRequested();

            if (bitmapData.PixelBuffer[i + 3] > 0x00)
            {
               var luminance = (bitmapData.PixelBuffer[i + 0] + bitmapData.PixelBuffer[i + 1] + bitmapData.PixelBuffer[i + 2]) / 3f;

               // Visible pixels whose average is below 160 get that average as their alpha, so
               // darker pixels become more transparent; an average of 100 gives alpha 100.
               // Brighter pixels keep their alpha.
               if (luminance < 160)
               {
                  bitmapData.PixelBuffer[i + 3] = (byte)luminance;
               }
            }

            // Each channel moves toward 255 by the tint factor, c + (255 - c) * f. A factor of 0
            // leaves c unchanged and a factor of 1 gives 255. For example, c = 100 and f = 0.5
            // give 177.5, which becomes 177.
            var blue = bitmapData.PixelBuffer[i + 0] + (divisor - bitmapData.PixelBuffer[i + 0]) * b;
            var green = bitmapData.PixelBuffer[i + 1] + (divisor - bitmapData.PixelBuffer[i + 1]) * g;
            var red = bitmapData.PixelBuffer[i + 2] + (divisor - bitmapData.PixelBuffer[i + 2]) * r;

            bitmapData.PixelBuffer[i + 0] = (byte)blue;
            bitmapData.PixelBuffer[i + 1] = (byte)green;
            bitmapData.PixelBuffer[i + 2] = (byte)red;
         }

         return CreateBitmapFromBitmapData(new BitmapData(bitmapData.Width, bitmapData.Height, bitmapData.PixelBuffer));
      }

      /// <summary>
      /// Width and Height are readonly, but the array contents remain writable, and every copy of
      /// the struct points at the same array.
      /// </summary>
      public readonly struct BitmapData
      {
         public readonly int Width;
         public readonly int Height;
         public readonly byte[] PixelBuffer;

         public BitmapData(int width, int height, byte[] pixelBuffer)
         {
            Width = width;
            Height = height;
            PixelBuffer = pixelBuffer;
         }

         public BitmapData Clone()
         {
            // Array.Clone copies the bytes into a new array, so edits to the clone do not reach
            // the original.
            return new BitmapData(Width, Height, (byte[])PixelBuffer.Clone());
         }
      }
   }
}
