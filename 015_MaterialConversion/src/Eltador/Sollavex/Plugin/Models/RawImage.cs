using System;

namespace Eltador.Sollavex.Plugin.Models
{
    //
    // Summary:
    //     Uncompressed image data
    [Serializable]
    public struct RawImage
    {
        //
        // Parameters:
        //   width:
        //     Image width in pixels
        //
        //   height:
        //     Image height in pixels
        //
        //   channels:
        //     Number of channels
        //
        //   dataType:
        //     Data type for each channel
        //
        //   buffer:
        //     Pointer to image data buffer
        public RawImage(int width, int height, int channels, ChannelDataType dataType, IntPtr buffer)
        {
            Width = width;
            Height = height;
            Channels = channels;
            DataType = dataType;
            Buffer = buffer;
        }

        //
        // Summary:
        //     Get size of the underlaying buffer (may be zero sized)
        public int BufferSize
        {
            get
            {
                // Element count is width times height times channels; for example 512 x 256 x 4
                // gives 524288 elements. Zero in any dimension gives a zero-sized buffer.
                int num = Width * Height * Channels;
                int num2;
                // Any data type other than the zero value is counted as four bytes per channel,
                // and the zero value as one byte. So the 512 x 256 x 4 example needs 2097152 bytes
                // when the type is non-zero.
                if (DataType != 0)
                {
                    num2 = 4;
                }
                else
                {
                    num2 = 1;
                }

                // The product is a 32-bit int with no overflow check, so very large images can
                // wrap to a wrong or negative size.
                return num * num2;
            }
        }

        //
        // Summary:
        //     Image width
        public readonly int Width;

        //
        // Summary:
        //     Image height
        public readonly int Height;

        //
        // Summary:
        //     Number of channels
        public readonly int Channels;

        //
        // Summary:
        //     Data type of each channel
        public readonly ChannelDataType DataType;

        //
        // Summary:
        //     Pointer to image data
        public readonly IntPtr Buffer;
    }
}
