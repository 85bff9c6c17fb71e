namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A height type defined by a normal texture.
    /// </summary>
    public sealed class NormalHeightSettings : HeightSettings
    {
        /// <summary>
        /// Height taken from a normal texture, with a required Intensity.
        /// </summary>
        public required ImageTexture NormalTexture { get; init; }
        public required double Intensity { get; init; }
    }
}
