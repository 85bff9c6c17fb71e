namespace Eltador.Cad.Documents
{
    /// <summary>
    /// Provides data for the <see cref="ICadDocuments.DocumentClosed" /> event.
    /// </summary>
    public sealed class DocumentClosedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the document which was closed.
        /// </summary>
        public required ICadDocument Document { get; init; }
    }
}
