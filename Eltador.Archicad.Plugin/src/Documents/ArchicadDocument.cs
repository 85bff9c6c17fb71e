using Eltador.Cad.Documents;
using Eltador.Cad.EmbeddedData;
using Eltador.Localization;

namespace Eltador.Archicad.Plugin.Documents;

/// <summary>
/// Archicad implementation of <see cref="ICadDocument"/>.
/// </summary>
public class ArchicadDocument : ICadDocument
{
    /// <inheritdoc />
    public string Name { get; private set; }

    /// <inheritdoc />
    public string? Filepath { get; private set; }

    /// <inheritdoc />
    public bool SupportsEmbeddedData => true;

    /// <inheritdoc />
    bool ICadDocument.IsAccessible => true;

    /// <inheritdoc />
    public bool IsClosed { get; private set; }

    /// <summary>
    /// Marks the document as closed.
    /// </summary>
    public void Close() => IsClosed = true;

    /// <summary>
    /// Updates properties with the document name obtained from the given <paramref name="filepath"/>.
    /// </summary>
    /// <param name="filepath">
    /// The path of a saved Archicad document.
    /// <br />
    /// Pass <c>null</c> or an empty string if the document wasn't saved.
    /// </param>
    public void Update(string? filepath)
    {
        // Null and empty paths are treated alike: the document gets the localized untitled name
        // and no file path.
        if (string.IsNullOrEmpty(filepath))
        {
            Name = Miscellaneous.Untitled_Name;
            Filepath = null;
            return;
        }

        // For example, "House.pln" gives the name "House".
        Name = System.IO.Path.GetFileNameWithoutExtension(filepath);
        Filepath = filepath;
    }

    /// <inheritdoc />
    public void VerifyAccess()
    {
        // After Close, every access check on this document throws. Nothing here reopens it.
        if (IsClosed)
            throw new DocumentClosedException(this);
    }
}
