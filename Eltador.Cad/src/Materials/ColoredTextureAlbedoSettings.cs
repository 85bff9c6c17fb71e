namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Specifies how a texture is rendered using additional coloring and fading.
    /// Compared to <see cref="TextureAlbedoSettings" /> the texture is always be shown.
    /// It is recommended that it is applied to low polygon objects like emissive grids.
    /// </summary>
    public sealed class ColoredTextureAlbedoSettings : TextureAlbedoSettings
    {
        /// <summary>
        /// Gets fade to apply to the image.
        /// </summary>
        public required double ImageFade { get; init; }

        /// <summary>
        /// Gets color to apply to the image. Not recommended for non-black and white images.
        /// </summary>
        public required ColorSource Color { get; init; }
    }
}
