namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Specifies a texture roughness setting.
    /// </summary>
    public sealed class TextureRoughnessSettings : RoughnessSettings
    {
        /// <summary>
        /// Gets a texture that describes the roughness value.
        /// </summary>
        public required ImageTexture RoughnessTexture { get; init; }

        /// <summary>
        /// Gets a fallback roughness when the texture is not available.
        /// </summary>
        public double RoughnessFallback { get; init; }
    }
}
