using Eltador.Cad.Materials;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// Raw pixels copied from the host's render queue.
    /// </summary>
    public class BitmapTexture : IExportTexture
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public int Channels { get; set; }

        public Api.Marshaling.ChannelDataType DataType { get; set; }

        public PixelFormat PixelFormat { get; set; }

        public byte[] Buffer { get; set; }

        public string FilenameHint { get; set; }

        /// <summary>
        /// Set when the bitmap is a transparency texture rather than a mono cut-out mask.
        /// </summary>
        public bool IsTransparencyTexture { get; set; }

        public bool HasAlphaChannel => Channels == 4;
    }
}
