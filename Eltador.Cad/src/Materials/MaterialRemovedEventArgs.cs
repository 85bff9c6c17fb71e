namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Provides data for the <see cref="IMaterialManager.MaterialRemoved" /> event.
    /// </summary>
    public sealed class MaterialRemovedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the removed material.
        /// </summary>
        public required ICadMaterial Material { get; init; }
    }
}
