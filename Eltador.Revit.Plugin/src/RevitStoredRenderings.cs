/*
 * Handles screenshots of the live rendering. A capture request is raised as an event that carries
 * the current live viewport. A stored screenshot becomes an image view in the target Revit
 * document, created from the given file inside a single transaction. That view is named after the
 * sanitized view name plus a timestamp.
 */
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Revit.Plugin.UpdateLogic;
using Eltador.Revit.Plugin.Revit;
using Eltador.Threading;
using Autodesk.Revit.DB;
using static Eltador.Localization.Revit;

namespace Eltador.Revit.Plugin;

public class RevitStoredRenderings : ICadStoredRenderings
{
    private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
    private readonly ICadDispatcher _dispatcher;
    private readonly DocumentChangeIgnorer _documentChangeIgnorer;

    public event EventHandler<TakeScreenshotRequestEventArgs> TakeScreenshotRequested;

    public RevitStoredRenderings(
        CurrentRenderingStateProvider currentRenderingStateProvider,
        ICadDispatcher dispatcher,
        DocumentChangeIgnorer documentChangeIgnorer)
    {
        _currentRenderingStateProvider = currentRenderingStateProvider;
        _dispatcher = dispatcher;
        _documentChangeIgnorer = documentChangeIgnorer;
    }

    public async Task RequestTakeScreenshotAsync()
    {
        // The viewport is taken from the current rendering state at the moment of the request.
        var eventArgs = new TakeScreenshotRequestEventArgs
        {
            LiveViewport = _currentRenderingStateProvider.CurrentState.LiveViewport
        };
        await TakeScreenshotRequested.InvokeAsync(this, eventArgs);
    }

    public async Task StoreScreenshotAsync(ICadDocument targetDocument, string viewName, string sourceFilename)
    {
        string sanitizedViewName = RevitUtils.SanitizeElementName(viewName);
        await _dispatcher.InvokeAsync(() =>
        {
            var revitDocument = (RevitDocument)targetDocument;
            revitDocument.VerifyAccess();
            var document = revitDocument.Document;
            // Declared before the transaction, so the using declarations dispose the transaction
            // first and the ignoring scope last. The scope therefore covers the whole commit.
            using var scope = _documentChangeIgnorer.StartIgnoring();
            using var transaction = new SafeTransaction(document, Commands_DocumentScreenshot_Title);
            var view = RevitMultiVersion.CreateImageView(document, sourceFilename);
            // Example: "Lobby" becomes "Lobby 2024-05-01-14-30-05 (Eltador)", so repeated
            // screenshots get distinct names to the second.
            view.Name = $"{sanitizedViewName} {DateTime.Now:yyyy-MM-dd-HH-mm-ss} (Eltador)";
            transaction.Commit();
        });
    }
}
