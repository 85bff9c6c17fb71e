/*
 * Declares the screenshot request event and a store method that returns an already completed task.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using System;
using System.Threading.Tasks;

namespace Eltador.Sketchup.Plugin;

public class SketchupStoredRenderings : ICadStoredRenderings
{
    public event EventHandler<TakeScreenshotRequestEventArgs>? TakeScreenshotRequested;

    public Task StoreScreenshotAsync(ICadDocument targetDocument, string viewName, string sourceFilename)
    {
        return Task.FromResult(0);
    }
}
