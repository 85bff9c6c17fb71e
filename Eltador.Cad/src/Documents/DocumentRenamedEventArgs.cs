namespace Eltador.Cad.Documents
{
    /// <summary>
    /// Provides data for the <see cref="ICadDocuments.DocumentRenamed" /> event.
    /// </summary>
    public sealed class DocumentRenamedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the document which was renamed.
        /// </summary>
        public required ICadDocument Document { get; init; }
    }
}
