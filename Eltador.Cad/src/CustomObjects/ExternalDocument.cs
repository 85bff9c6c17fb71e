namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A model file linked into the document.
/// </summary>
public sealed record ExternalDocument : CustomObject
{
    public string Filepath { get; init; }
}
