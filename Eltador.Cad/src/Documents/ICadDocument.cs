namespace Eltador.Cad.Documents;

/// <summary>
/// Container for functionality and information of a document in the CAD.
/// </summary>
public interface ICadDocument
{
    /// <summary>
    /// Gets the name of the document.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the filepath of the document. Empty string if the document is unsaved.
    /// </summary>
    string Filepath { get; }

    /// <summary>
    /// Gets a value for whether the document supports storing embedded data, via the <see cref="Eltador.Cad.EmbeddedData.ICadEmbeddedData"/> API.
    /// </summary>
    bool SupportsEmbeddedData { get; }

    /// <summary>
    /// Gets a value for whether the document is accessible from the CAD instance handle.
    /// </summary>
    bool IsAccessible { get; }

    /// <summary>
    /// Gets a value for whether the document is closed in the CAD.
    /// </summary>
    bool IsClosed { get; }
}
