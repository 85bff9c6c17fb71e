/*
 * Rejects storing screenshots, because Rhino documents keep no renderings. StoreScreenshotAsync
 * throws NotSupportedException at the call itself, not through the returned task.
 */
namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad;
  using Eltador.Cad.Documents;
  using Eltador.Cad.RenderingSync;

  /// <summary>
  /// Rhino keeps no renderings in its documents.
  /// </summary>
  public class RhinoStoredRenderings : ICadStoredRenderings
  {
    public event EventHandler<TakeScreenshotRequestEventArgs> TakeScreenshotRequested;

    public Task StoreScreenshotAsync(ICadDocument targetDocument, string viewName, string sourceFilename)
      => throw new NotSupportedException("Rhino documents do not store renderings.");
  }
}
