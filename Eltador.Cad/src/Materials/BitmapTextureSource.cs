namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A texture source content as a bitmap.
    /// </summary>
    public sealed class BitmapTextureSource : TextureSource
    {
        /// <summary>
        /// Raw pixel data of PixelWidth by PixelHeight pixels, laid out according to PixelFormat.
        /// </summary>
        public required byte[] Bitmap { get; init; }
        public required int PixelWidth { get; init; }
        public required int PixelHeight { get; init; }
        public required PixelFormat PixelFormat { get; init; }
        public string? FilenameHint { get; init; }
    }
}
