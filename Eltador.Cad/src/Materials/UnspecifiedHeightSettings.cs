/*
 * Height setting of unspecified kind that holds a required texture and height.
 */
namespace Eltador.Cad.Materials
{
    /// <summary>
    /// An unspecified height setting.
    /// </summary>
    public sealed class UnspecifiedHeightSettings : HeightSettings
    {
        public required ImageTexture Texture { get; init; }
        public required double Height { get; init; }
        /// <summary>
        /// Optional value that stays null unless it is set.
        /// </summary>
        public double? UpgradedBumpToDisplacementHeight { get; init; }
    }
}
