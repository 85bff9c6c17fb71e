namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Provides data for the <see cref="ILiveDocument.SelectedMaterialChanged" /> event.
    /// </summary>
    public sealed class SelectedMaterialChangedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the selected material.
        /// </summary>
        public required ICadMaterial SelectedMaterial { get; init; }
    }
}
