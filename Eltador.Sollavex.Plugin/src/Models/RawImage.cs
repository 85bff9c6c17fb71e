/*
 * Describes an image in memory that this struct does not own: its width, height, channel count,
 * element type and a pointer to the pixel data. The struct only stores the pointer and never
 * allocates or frees it.
 */
using System;

namespace Eltador.Sollavex.Plugin.Models
{
    public enum ChannelDataType
    {
        BYTE,
        FLOAT
    }

    [Serializable]
    public struct RawImage
    {
        public readonly int Width;
        public readonly int Height;
        public readonly int Channels;
        public readonly ChannelDataType DataType;
        public readonly IntPtr Buffer;

        public int BufferSize
        {
            get
            {
                // Each channel value is one byte for BYTE or four bytes for FLOAT. For example, a
                // 640×480 image with 4 FLOAT channels is 640×480×4×4 = 4,915,200 bytes.
                int sizeElement = DataType == ChannelDataType.BYTE ? 1 : sizeof(float);
                return Width * Height * Channels * sizeElement;
            }
        }

        public RawImage(int width, int height, int channels, ChannelDataType dataType, IntPtr buffer)
        {
            Width = width;
            Height = height;
            Channels = channels;
            DataType = dataType;
            Buffer = buffer;
        }
    }
}
