namespace Eltador.Cad.Documents
{
    /// <summary>
    /// Provides data for the <see cref="ICadDocuments.DocumentAccessChanged" /> event.
    /// </summary>
    public sealed class DocumentAccessChangedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the documents whose <see cref="ICadDocument.IsAccessible"/> value has changed.
        /// </summary>
        public required ICadDocument[] Documents { get; init; }
    }
}
