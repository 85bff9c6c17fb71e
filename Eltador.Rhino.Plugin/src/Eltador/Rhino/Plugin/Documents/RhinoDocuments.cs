/*
 * Keeps one wrapper per Rhino document, keyed by its runtime serial number, and turns Rhino's
 * static document events into the plug-in's own events. Get creates wrappers on demand, so a
 * wrapper also exists for any document first seen through ActiveDocument or the open events.
 * Closing a document removes its wrapper before DocumentClosed is raised.
 */
namespace Eltador.Rhino.Plugin.Documents
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Eltador.Cad.Documents;

  using global::Rhino;

  /// <summary>
  /// Follows Rhino's open, close and active-document events and keeps one <see cref="RhinoDocument"/> per
  /// open document.
  /// </summary>
  public class RhinoDocuments : IRhinoDocuments
  {
    /// <summary>
    /// Keyed by RhinoDoc.RuntimeSerialNumber.
    /// </summary>
    private readonly Dictionary<uint, RhinoDocument> _documents = new();

    public RhinoDocuments()
    {
      // LoadingDocument is set when opening begins and cleared in OnEndOpenDocument.
      RhinoDoc.BeginOpenDocument += (_, e) => LoadingDocument = Get(e.Document);
      RhinoDoc.EndOpenDocument += OnEndOpenDocument;
      RhinoDoc.CloseDocument += OnCloseDocument;
      RhinoDoc.ActiveDocumentChanged += (_, e) =>
        ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs { ActiveDocument = ActiveDocument });
      // A document that is already open when this object is made gets its wrapper now, since no
      // open event will come for it.
      if (RhinoDoc.ActiveDoc != null)
      {
        Get(RhinoDoc.ActiveDoc);
      }
    }

    public event EventHandler<DocumentOpenedEventArgs> DocumentOpening;

    public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

    public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

    public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;

    public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;

    public RhinoDocument LoadingDocument { get; private set; }

    /// <summary>
    /// Reading this can create and store a wrapper through Get.
    /// </summary>
    public ICadDocument ActiveDocument => RhinoDoc.ActiveDoc == null ? null : Get(RhinoDoc.ActiveDoc);

    /// <summary>
    /// Wrappers marked IsClosed are filtered out here, in addition to the removal on close.
    /// </summary>
    public ICadDocument[] GetAllDocuments() => _documents.Values.Where(d => !d.IsClosed).ToArray<ICadDocument>();

    /// <summary>
    /// The wrapper of <paramref name="document"/>, created on first use.
    /// </summary>
    public RhinoDocument Get(RhinoDoc document)
    {
      if (!_documents.TryGetValue(document.RuntimeSerialNumber, out var result))
      {
        // Later lookups with the same serial number return this same wrapper.
        result = new RhinoDocument(document);
        _documents[document.RuntimeSerialNumber] = result;
      }

      return result;
    }

    private void OnEndOpenDocument(object sender, DocumentOpenEventArgs e)
    {
      var document = Get(e.Document);
      // DocumentOpening handlers still see LoadingDocument set, while DocumentOpened handlers see
      // it null.
      DocumentOpening?.Invoke(this, new DocumentOpenedEventArgs { Document = document });
      LoadingDocument = null;
      DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs { Document = document });
    }

    private void OnCloseDocument(object sender, DocumentEventArgs e)
    {
      // A document that never got a wrapper raises no DocumentClosed.
      if (_documents.Remove(e.Document.RuntimeSerialNumber, out var document))
      {
        DocumentClosed?.Invoke(this, new DocumentClosedEventArgs { Document = document });
      }
    }
  }
}
