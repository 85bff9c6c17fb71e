/*
 * Copies raw native image memory into managed Bitmap2 objects and turns those into frozen WPF
 * bitmaps. Both directions return null for zero height, width or channel count. Both also reject,
 * with a logged warning, any data type and channel combination that GetPixelFormat cannot map.
 * Only 8-bit data with 1, 3 or 4 channels maps to a format. Four-channel data has red and blue
 * swapped in a copy before it is written.
 */
namespace MaterialConversion;

using Eltador.Sollavex.Plugin.Models;
using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

/// <summary>
/// Converts raw images to bitmaps and bitmaps to displayable bitmap sources
/// </summary>
public class RawImageConverter : IImageConverter
{
    private readonly Logger logger;

    public RawImageConverter(Logger logger)
    {
        this.logger = logger;
    }

    public Bitmap2 ConvertImage(RawImage rawImage)
    {
        if (rawImage.Height == 0 || rawImage.Width == 0 || rawImage.Channels == 0)
        {
            return null;
        }

        // The format is looked up here only to validate the image; ToBitmapSource looks it up
        // again when displaying.
        if (GetPixelFormat(rawImage.DataType, rawImage.Channels) is null)
        {
            ExceptionReporter.LogWarning(this.logger, $"Cannot convert {nameof(RawImage)} to {nameof(Bitmap2)}, because the necessary {nameof(PixelFormat)} does not exist for {nameof(rawImage.DataType)}: {rawImage.DataType} and {nameof(rawImage.Channels)}: {rawImage.Channels}");
            return null;
        }

        // The pixels are copied out of the native pointer into a new managed array, so the Bitmap2
        // holds its own bytes. Exactly BufferSize bytes are read.
        return new Bitmap2(rawImage.Width, rawImage.Height, rawImage.Channels, rawImage.DataType, CopyBuffer(rawImage.Buffer, rawImage.BufferSize));
    }

    public BitmapSource ToBitmapSource(Bitmap2 sollavexBitmap)
    {
        if (sollavexBitmap.Height == 0 || sollavexBitmap.Width == 0 || sollavexBitmap.Channels == 0)
        {
            return null;
        }

        var pixelFormat = GetPixelFormat(sollavexBitmap.DataType, sollavexBitmap.Channels);
        if (pixelFormat is null)
        {
            ExceptionReporter.LogWarning(this.logger, $"Cannot convert {nameof(Bitmap2)} to {nameof(BitmapSource)}, because the necessary {nameof(PixelFormat)} does not exist for {nameof(sollavexBitmap.DataType)}: {sollavexBitmap.DataType} and {nameof(sollavexBitmap.Channels)}: {sollavexBitmap.Channels}");
            return null;
        }

        // Result of this line is actually BGRA32, so we need to swap
        // This implicit conversion is not documented!!!
        var buffer = sollavexBitmap.Buffer;
        if (pixelFormat.Value == PixelFormats.Bgra32)
        {
            // Swaps in a copy, so the Bitmap2 buffer is left as it is and a second call gives the
            // same colours.
            buffer = (byte[])sollavexBitmap.Buffer.Clone();
            SwapRedBlueChannels(buffer);
        }

        // Rows are taken as tightly packed with one byte per channel: a 100-pixel-wide
        // four-channel image gets a stride of 400 bytes.
        var stride = sollavexBitmap.Width * sollavexBitmap.Channels;
        // 96 DPI on both axes makes one pixel equal one device-independent unit in WPF.
        var bitmap = new WriteableBitmap(sollavexBitmap.Width, sollavexBitmap.Height, 96.0, 96.0, pixelFormat.Value, null);
        bitmap.WritePixels(new(0, 0, sollavexBitmap.Width, sollavexBitmap.Height), buffer, stride, 0);
        bitmap.Freeze(); // Prevent memory leaks
        return bitmap;
    }

    internal static void SwapRedBlueChannels(byte[] buffer)
    {
        // Steps one 4-byte pixel at a time, exchanging bytes 0 and 2 and leaving bytes 1 and 3 in
        // place, so R,G,B,A becomes B,G,R,A.
        for (var index = 0; index < buffer.Length; index += 4)
        {
            var temp = buffer[index];
            buffer[index] = buffer[index + 2];
            buffer[index + 2] = temp;
        }
    }

    private static PixelFormat? GetPixelFormat(ChannelDataType dataType, int channels)
    {
        if (dataType == ChannelDataType.UINT8)
        {
            if (channels == 1)
            {
                return PixelFormats.Gray8;
            }
            else if (channels == 3)
            {
                return PixelFormats.Rgb24;
            }
            else if (channels == 4)
            {
                return PixelFormats.Bgra32; // Results actually in three color channels in reversed order plus one alpha channel
            }
        }

        return null;
    }

    private static byte[] CopyBuffer(nint pointer, int size)
    {
        var buffer = new byte[size];
        Marshal.Copy(pointer, buffer, 0, size);
        return buffer;
    }
}
