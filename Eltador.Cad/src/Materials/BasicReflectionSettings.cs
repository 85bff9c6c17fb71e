namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Represents basic reflection settings containing roughness and specular parameters.
    /// </summary>
    public sealed class BasicReflectionSettings
    {
        /// <summary>
        /// Gets or sets the roughness configuration for this reflection.
        /// </summary>
        public required RoughnessSettings Roughness { get; set; }

        /// <summary>
        /// Gets the specular intensity value of the reflection.
        /// </summary>
        public double Specular { get; init; }
    }
}
