namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Provides data for the <see cref="IMaterialManager.MaterialAdded" /> event.
    /// </summary>
    public sealed class MaterialAddedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the newly added material.
        /// </summary>
        public required ICadMaterial Material { get; init; }
    }
}
