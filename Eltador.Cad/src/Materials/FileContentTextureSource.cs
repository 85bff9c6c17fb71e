namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A file content texture source content.
    /// </summary>
    public sealed class FileContentTextureSource : TextureSource
    {
        /// <summary>
        /// Encoded file bytes rather than raw pixels. ImageType names the encoding.
        /// </summary>
        public required byte[] Content { get; set; }
        public required BitmapEncoding ImageType { get; init; }
        public string? FilenameHint { get; init; }
    }
}
