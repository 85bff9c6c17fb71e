namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Provides data for the <see cref="IMaterialManager.MaterialChanged" /> event.
    /// </summary>
    public sealed class MaterialChangedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the newly added material generated from the material request.
        /// </summary>
        public required ICadMaterial Material { get; init; }
    }
}
