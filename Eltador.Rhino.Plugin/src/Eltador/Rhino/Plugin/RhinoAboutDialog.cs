namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;

  /// <summary>
  /// No Rhino command opens the about dialog; the renderer side may.
  /// </summary>
  public class RhinoAboutDialog : ICadAboutDialog
  {
    public event EventHandler<AsyncEventArgs> OpenAboutDialogRequested;
  }
}
