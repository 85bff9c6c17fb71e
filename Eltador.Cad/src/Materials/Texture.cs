namespace Eltador.Cad.Materials
{
    /// <summary>
    /// A base class for a texture to be able to specify any type of
    /// custom transform, brightness or other properties.
    /// </summary>
    public abstract class Texture
    {
        /// <summary>
        /// The internal constructor keeps texture kinds inside this assembly.
        /// </summary>
        internal Texture() { }

        /// <summary>
        /// Gets or sets the texture transformation.
        /// </summary>
        public required Transformation Transformation { get; set; }
        public bool IsInverted { get; set; }
        /// <summary>
        /// Brightness defaults to 1.0. IsInverted defaults to false and Slot to null.
        /// </summary>
        public double Brightness { get; set; } = 1.0;
        public SlotSource? Slot { get; set; }
    }
}
