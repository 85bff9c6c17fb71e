namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Specifies how a normal texture is rendered using additional settings.
    /// </summary>
    public class TextureAlbedoSettings : AlbedoSettings
    {
        /// <summary>
        /// Gets the texture which contains the color information.
        /// </summary>
        public required Texture Texture { get; init; }

        /// <summary>
        /// Gets tint to apply to the image.
        /// </summary>
        public ColorSource TintColor { get; init; } = GlmSharp.dvec3.Ones;
    }
}
