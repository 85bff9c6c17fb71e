namespace Eltador.Cad.Documents;

/// <summary>
/// Summary of all documents which the CAD instance has open, as well as management features.
/// </summary>
public interface ICadDocuments
{
    /// <summary>
    /// Gets the current <see cref="ICadDocument"/> which is being used by the user.
    /// </summary>
    ICadDocument ActiveDocument { get; }

    /// <summary>
    /// Raised when the active document has changed.
    /// </summary>
    event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

    /// <summary>
    /// Returns all known unique documents.
    /// </summary>
    ICadDocument[] GetAllDocuments();

    /// <summary>
    /// Raised when a new document has opened in the CAD.
    /// </summary>
    event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

    /// <summary>
    /// Raised when a document has been closed in the CAD.
    /// </summary>
    event EventHandler<DocumentClosedEventArgs> DocumentClosed;

    /// <summary>
    /// Raised when a document's name has changed in the CAD.
    /// </summary>
    event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;

    /// <summary>
    /// Raised when a document's ability to be used has changed in the CAD.
    /// </summary>
    event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;
}
