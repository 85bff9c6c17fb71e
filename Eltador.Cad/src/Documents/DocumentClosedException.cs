namespace Eltador.Cad.Documents;

/// <summary>
/// Thrown when an operation needs a document that was closed.
/// </summary>
public class DocumentClosedException : Exception
{
    public DocumentClosedException(ICadDocument document)
        : base($"The document '{document?.Name}' was closed.") => Document = document;

    public ICadDocument Document { get; }
}
