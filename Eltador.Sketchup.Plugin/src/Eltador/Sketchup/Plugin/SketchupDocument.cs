/*
 * Wraps a SketchUp model as a CAD document. Update copies the document's name and path from the
 * model. Its closed flag is set only by Close, after which VerifyAccess throws.
 */
using Eltador.Cad.Documents;
using Eltador.Localization;
using System.IO;

namespace Eltador.Sketchup.Plugin
{
  /// <summary>
  /// Wraps a SketchUp model.
  /// </summary>
  public class SketchupDocument : ICadDocument
  {
    public SketchupDocument(Sketchup.SketchupApi.Sketchup.IModel model)
    {
      Model = model;
    }

    public Sketchup.SketchupApi.Sketchup.IModel Model { get; }
    /// <summary>
    /// Null until Update is called; an empty model title becomes the localized untitled name.
    /// </summary>
    public string Name { get; private set; }
    public string Filepath { get; private set; }

    public bool SupportsEmbeddedData => true;
    public bool IsAccessible => true;
    public bool IsClosed { get; private set; }

    public void Close()
    {
      IsClosed = true;
    }

    public void Update(Sketchup.SketchupApi.Sketchup.IModel model)
    {
      Name = model.Title;
      if (string.IsNullOrEmpty(Name)) Name = Miscellaneous.Untitled_Name;
      Filepath = model.Path;
    }

    public void VerifyAccess()
    {
      if (IsClosed) throw new DocumentClosedException(this);
    }
  }
}
