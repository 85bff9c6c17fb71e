/*
 * Fills the custom-object slot of the host's service set with stubs, so it can be passed wherever
 * ICadCustomObjects is required, as ArchicadCad's constructor does.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad.CustomObjects;
using Eltador.Cad.Documents;

namespace Eltador.Archicad.Plugin
{
  /// <summary>
  /// Custom objects are unsupported for this host: the events are never raised and every operation
  /// throws NotSupportedException, so callers must not invoke them.
  /// </summary>
  public class ArchicadCustomObjects : ICadCustomObjects
  {
    #region events

    /// <summary>
    /// Subscribing still succeeds and keeps the handler referenced for this object's lifetime, even
    /// though nothing calls it.
    /// </summary>
    public event EventHandler<AsyncEventArgs> OpenCustomObjectsDialogRequested;

    public event EventHandler<SelectedObjectChangedEventArgs> SelectedObjectChanged;

    public event EventHandler<SaveNativeObjectAsExternalDocumentRequestEventArgs> SaveNativeObjectAsExternalDocumentRequested;

    #endregion events

    #region members

    /// <summary>
    /// The exception is thrown synchronously before any Task exists, so callers see it at the call
    /// itself, not when awaiting.
    /// </summary>
    public Task PlaceNewObjectAsync(CustomObject data)
    {
      throw new NotSupportedException();
    }

    public Task SetPreviewOfSelectedObjectAsync(CustomObject data)
    {
      throw new NotSupportedException();
    }

    public Task WriteSelectedObjectAsync(CustomObject data)
    {
      throw new NotSupportedException();
    }

    public Task EnterEditToolAsync()
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// The arguments are never inspected, so null values reach the same exception.
    /// </summary>
    public Task SaveNativeObjectAsExternalDocumentAsync(ICadDocument document, string nativeObjectId, string filepath)
    {
      throw new NotSupportedException();
    }

    #endregion members
  }
}
