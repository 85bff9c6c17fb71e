#nullable disable
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Settings which specify a transparency texture that can be used to specify a texture mask.
    /// </summary>
    public sealed class MaskTextureTransparencySettings : TransparencySettings
    {
        /// <summary>
        /// Transparency comes from a mask texture alone, with no tint or opacity.
        /// </summary>
        public required ImageTexture MaskTexture { get; init; }
    }
}
