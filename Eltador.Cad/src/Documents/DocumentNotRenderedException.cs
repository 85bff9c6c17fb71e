namespace Eltador.Cad.Documents;

/// <summary>
/// Thrown when an operation needs a document that is not being rendered.
/// </summary>
public class DocumentNotRenderedException : Exception
{
    public DocumentNotRenderedException(ICadDocument document)
        : base($"The document '{document?.Name}' is not being rendered.") => Document = document;

    public ICadDocument Document { get; }
}
