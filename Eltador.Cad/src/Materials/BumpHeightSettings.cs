/*
 * Height setting pairing a bump image texture with a numeric amount.
 */
namespace Eltador.Cad.Materials
{
    public sealed class BumpHeightSettings : HeightSettings
    {
        public required ImageTexture BumpTexture { get; set; }
        public required double Amount { get; set; }
    }
}
