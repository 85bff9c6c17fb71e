namespace Eltador.Cad.Documents
{
    /// <summary>
    /// Provides data for the <see cref="ICadDocuments.DocumentOpened" /> event.
    /// </summary>
    public sealed class DocumentOpenedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the document which was opened.
        /// </summary>
        public required ICadDocument Document { get; init; }
    }
}
