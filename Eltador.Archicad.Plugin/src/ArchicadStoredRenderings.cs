/*
 * Meets the stored-renderings contract without doing anything: the store call returns an
 * already-completed task, and the screenshot request event is never raised from this class.
 */
using System;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;

namespace Eltador.Archicad.Plugin
{
  public class ArchicadStoredRenderings : ICadStoredRenderings
  {
    #region events

    public event EventHandler<TakeScreenshotRequestEventArgs> TakeScreenshotRequested;

    #endregion events

    #region methods

    public Task StoreScreenshotAsync(ICadDocument targetDocument, string viewName, string sourceFilename)
    {
      return Task.FromResult(0);
    }

    #endregion methods
  }
}
