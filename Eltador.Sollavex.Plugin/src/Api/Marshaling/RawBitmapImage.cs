using System;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// Raw pixels the host hands to a render queue callback; the buffer is valid only during the
    /// call.
    /// </summary>
    public readonly struct RawBitmapImage
    {
        public readonly int Width;
        public readonly int Height;
        public readonly int Channels;
        public readonly ChannelDataType DataType;
        public readonly IntPtr Buffer;

        public RawBitmapImage(int width, int height, int channels, ChannelDataType dataType, IntPtr buffer)
        {
            Width = width;
            Height = height;
            Channels = channels;
            DataType = dataType;
            Buffer = buffer;
        }

        public int BufferSize => Width * Height * Channels * (DataType == ChannelDataType.BYTE ? 1 : sizeof(float));
    }
}
