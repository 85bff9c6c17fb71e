namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Specifies settings for straws for foliage and carpet materials.
    /// </summary>
    public sealed class StrawSettings
    {
        /// <summary>
        /// Shared by grass and carpet materials. Both values are required.
        /// </summary>
        public required double Height { get; init; }
        public required double HeightVariation { get; init; }
    }
}
