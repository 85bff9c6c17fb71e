namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;

  /// <summary>
  /// Opens the uploads manager by raising the request for the renderer side to handle.
  /// </summary>
  public class RhinoUploadManagement : ICadUploadManagement
  {
    public event EventHandler<AsyncEventArgs> OpenUploadManagementDialogRequested;

    public async Task RequestOpenUploadManagementDialogAsync()
    {
      await OpenUploadManagementDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }
  }
}
