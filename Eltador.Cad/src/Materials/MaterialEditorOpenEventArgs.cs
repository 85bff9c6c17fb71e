namespace Eltador.Cad.Materials
{
    /// <summary>
    /// Provides data for the <see cref="IMaterialManager.MaterialEditorOpen" /> event.
    /// </summary>
    public sealed class MaterialEditorOpenEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the material to prefill the editor.
        /// </summary>
        public ICadMaterial? SelectedMaterial { get; init; }
    }
}
