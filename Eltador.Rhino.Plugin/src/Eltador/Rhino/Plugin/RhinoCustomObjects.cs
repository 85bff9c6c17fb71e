/*
 * Reports that Rhino has no custom objects: every operation throws NotSupportedException.
 */
namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;
  using Eltador.Cad.CustomObjects;
  using Eltador.Cad.Documents;

  /// <summary>
  /// Rhino has no custom objects.
  /// </summary>
  public class RhinoCustomObjects : ICadCustomObjects
  {
    public event EventHandler<AsyncEventArgs> OpenCustomObjectsDialogRequested;
    public event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;
    public event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs> SaveNativeObjectAsExternalDocumentRequested;

    /// <summary>
    /// These methods are not async, so the exception is thrown at the call itself rather than
    /// stored in a returned task. A caller that awaits them still sees it, at the call.
    /// </summary>
    public Task PlaceNewObjectAsync(CustomObject data) => throw new NotSupportedException();
    public Task SetPreviewOfSelectedObjectAsync(CustomObject data) => throw new NotSupportedException();
    public Task WriteSelectedObjectAsync(CustomObject data) => throw new NotSupportedException();
    public Task EnterEditToolAsync() => throw new NotSupportedException();
    public Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document, string nativeObjectId, string filepath) => throw new NotSupportedException();
  }
}
