/*
 * Height setting pairing a displacement image texture with a numeric amount.
 */
namespace Eltador.Cad.Materials
{
    public sealed class DisplacementHeightSettings : HeightSettings
    {
        public required ImageTexture DisplacementTexture { get; set; }
        public required double Amount { get; set; }
    }
}
