using Eltador.Cad.Documents;
using IModel = Eltador.Sketchup.SketchupApi.Sketchup.IModel;

namespace Eltador.Sketchup.Plugin
{
  /// <summary>
  /// The other half of SketchupDocuments: which model is the active document, and the host's save and
  /// quit notifications.
  /// </summary>
  public partial class SketchupDocuments
  {
    /// <summary>
    /// The same model only refreshes name and path; another model closes the current document and
    /// opens a new one for it. Observers hear DocumentOpening before DocumentOpened.
    /// </summary>
    private void SetActiveDocument(IModel model)
    {
      if (_activeDocument != null && model != null && Equals(_activeDocument.Model, model))
      {
        UpdateDocument(_activeDocument);
        return;
      }

      CloseActiveDocument();
      if (model == null)
      {
        ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs { ActiveDocument = null });
        return;
      }

      var document = new SketchupDocument(model);
      document.Update(model);
      _activeDocument = document;
      DocumentOpening?.Invoke(this, new DocumentOpenedEventArgs { Document = document });
      DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs { Document = document });
      ActiveDocumentChanged?.Invoke(this, new ActiveDocumentChangedEventArgs { ActiveDocument = document });
    }

    private void UpdateDocument(SketchupDocument document)
    {
      var (name, path) = (document.Name, document.Filepath);
      document.Update(document.Model);
      if (name != document.Name || path != document.Filepath)
      {
        DocumentRenamed?.Invoke(this, new DocumentRenamedEventArgs { Document = document });
      }
    }

    private void CloseActiveDocument()
    {
      var document = _activeDocument;
      if (document == null) return;
      _activeDocument = null;
      document.Close();
      DocumentClosed?.Invoke(this, new DocumentClosedEventArgs { Document = document });
    }

    /// <summary>
    /// "Save as" gives the model a new title and path.
    /// </summary>
    public void OnPostSaveModel(IModel model)
    {
      _logger.LogDebug($"PostSaveModel: {model.Path}");
      if (_activeDocument != null && Equals(_activeDocument.Model, model))
      {
        UpdateDocument(_activeDocument);
      }
    }

    public void OnQuit()
    {
      _logger.LogDebug("Quit");
      CloseActiveDocument();
    }
  }
}
