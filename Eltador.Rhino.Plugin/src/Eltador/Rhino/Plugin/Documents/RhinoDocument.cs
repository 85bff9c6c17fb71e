namespace Eltador.Rhino.Plugin.Documents
{
  using System;

  using Eltador.Cad.Documents;

  using global::Rhino;

  /// <summary>
  /// A Rhino document as the renderer side sees it.
  /// </summary>
  public class RhinoDocument : ICadDocument
  {
    public RhinoDocument(RhinoDoc document)
    {
      Document = document;
    }

    public RhinoDoc Document { get; }

    public string Name => Document.Name ?? "Untitled";

    public string Filepath => Document.Path;

    public bool SupportsEmbeddedData => false;

    public bool IsAccessible => !Document.IsClosed;

    public bool IsClosed => Document.IsClosed;

    /// <summary>
    /// Throws when the document was closed (its objects are gone).
    /// </summary>
    public void VerifyAccess()
    {
      if (IsClosed)
      {
        throw new InvalidOperationException($"Document {Name} is closed.");
      }
    }
  }
}
