namespace Eltador.Cad.Views
{
    /// <summary>
    /// Provides data for the <see cref="ICadDocument.ViewChanged" /> event.
    /// </summary>
    public sealed class ViewChangedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the changed view.
        /// </summary>
        public required ICadView View { get; init; }

        /// <summary>
        /// Gets the name of the view before the change.
        /// </summary>
        /// <remarks>
        /// This is usually the current name of the view.
        /// </remarks>
        public required string OldName { get; init; }
    }
}
