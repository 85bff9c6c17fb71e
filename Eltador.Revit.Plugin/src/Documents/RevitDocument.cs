/*
 * Wraps one Revit Document as an ICadDocument. Name and Filepath are copies taken at construction
 * and refreshed only by UpdateProperties, while IsClosed reads the document's IsValidObject live,
 * and VerifyAccess turns a closed document into a DocumentClosedException.
 */
using Autodesk.Revit.DB;
using Eltador.Cad.Documents;

namespace Eltador.Revit.Plugin.Documents
{
  public class RevitDocument : ICadDocument
  {
    public Autodesk.Revit.DB.Document Document { get; }

    public string Name { get; private set; }

    public string Filepath { get; private set; }

    public bool SupportsEmbeddedData { get; }

    public bool IsAccessible => true;

    public bool IsClosed => !Document.IsValidObject;

    public RevitDocument(Autodesk.Revit.DB.Document document)
    {
      Document = document;
      UpdateProperties();

      SupportsEmbeddedData = !Document.IsFamilyDocument;
    }

    public void UpdateProperties()
    {
      Name = Document.Title;

      // An empty PathName is stored as null rather than as an empty string.
      Filepath = string.IsNullOrEmpty(Document.PathName) ? null : Document.PathName;
    }
    
    public void VerifyAccess() 
    {
      if (IsClosed) 
      {
        throw new DocumentClosedException(this);        
      }
    }
  }
}
