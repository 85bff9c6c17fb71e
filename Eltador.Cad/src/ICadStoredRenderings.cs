using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;

namespace Eltador.Cad;

/// <summary>
/// Screenshots which the CAD stores in its documents.
/// </summary>
public interface ICadStoredRenderings
{
    /// <summary>
    /// Raised when a CAD command asks Eltador to take a screenshot of the live viewport.
    /// </summary>
    event EventHandler<TakeScreenshotRequestEventArgs> TakeScreenshotRequested;

    /// <summary>
    /// Stores the image file <paramref name="sourceFilename"/> in <paramref name="targetDocument"/>
    /// under a name derived from <paramref name="viewName"/>.
    /// </summary>
    Task StoreScreenshotAsync(ICadDocument targetDocument, string viewName, string sourceFilename);
}
