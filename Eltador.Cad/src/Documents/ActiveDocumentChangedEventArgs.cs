namespace Eltador.Cad.Documents
{
    /// <summary>
    /// Provides data for the <see cref="ICadDocuments.ActiveDocumentChanged" /> event.
    /// </summary>
    public sealed class ActiveDocumentChangedEventArgs : AsyncEventArgs
    {
        /// <summary>
        /// Gets the document which is active now; null when no document is active.
        /// </summary>
        public ICadDocument ActiveDocument { get; init; }
    }
}
