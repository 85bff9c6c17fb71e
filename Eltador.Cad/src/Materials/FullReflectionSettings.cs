namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Represents full reflection configuration settings.
    /// </summary>
    public sealed class FullReflectionSettings
    {
        /// <summary>
        /// Gets or sets the roughness settings for the reflection.
        /// </summary>
        public required RoughnessSettings Roughness { get; set; }

        /// <summary>
        /// Gets or sets the metallic property of the reflection.
        /// </summary>
        public double Metallic { get; set; }

        /// <summary>
        /// Gets or sets the specular property of the reflection.
        /// </summary>
        public double Specular { get; init; }
    }
}
