namespace Eltador.Cad.Documents;

/// <summary>
/// Thrown when an operation needs a document that is not accessible from the CAD.
/// </summary>
public class DocumentInaccessibleException : Exception
{
    public DocumentInaccessibleException(ICadDocument document)
        : base($"The document '{document?.Name}' is not accessible from the CAD.") => Document = document;

    public ICadDocument Document { get; }
}
