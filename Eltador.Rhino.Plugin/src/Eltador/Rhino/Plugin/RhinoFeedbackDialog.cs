namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;

  /// <summary>
  /// Opens the feedback dialog by raising the request for the renderer side to handle.
  /// </summary>
  public class RhinoFeedbackDialog : ICadFeedbackDialog
  {
    public event EventHandler<AsyncEventArgs> OpenFeedbackDialogRequested;

    public async Task RequestOpenFeedbackDialogAsync()
    {
      await OpenFeedbackDialogRequested.InvokeAsync(this, new AsyncEventArgs());
    }
  }
}
