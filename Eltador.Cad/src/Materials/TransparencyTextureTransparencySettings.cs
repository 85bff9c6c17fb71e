#nullable disable
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A transparency setting with a transparency texture.
    /// </summary>
    public sealed class TransparencyTextureTransparencySettings : AlphaTransparencySettings 
    {
        /// <summary>
        /// Adds a transparency texture on top of the alpha tint, opacity and refractive index.
        /// </summary>
        public required ImageTexture TransparencyTexture { get; init; }
    }
}
