namespace Eltador.Cad.Views
{
    /// <summary>
    /// Provides data for the <see cref="ICadDocument.ViewAdded" /> event.
    /// </summary>
    public sealed class ViewAddedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the newly added view.
        /// </summary>
        public required ICadView View { get; init; }
    }
}
