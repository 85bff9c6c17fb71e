using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Threading;
using static Eltador.Localization.Revit;

namespace Eltador.Revit.Plugin.RenderingSync
{
    /// <summary>
    /// The service for handling what to do with the user's requests from Eltador. This new model of screenshot storage create a new image view in the revit file.
    /// </summary>
    public class RevitStoredRenderings : Cad.ICadStoredRenderings
    {
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly ICadDispatcher _dispatcher;
        private readonly DocumentChangeIgnorer _documentChangeIgnorer;

        public event EventHandler<TakeScreenshotRequestEventArgs> TakeScreenshotRequested;

        /// <summary>
        /// Object constructor
        /// </summary>
        public RevitStoredRenderings(
            CurrentRenderingStateProvider currentRenderingStateProvider, ICadDispatcher dispatcher,
            DocumentChangeIgnorer documentChangeIgnorer)
        {
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _dispatcher = dispatcher;
            _documentChangeIgnorer = documentChangeIgnorer;
        }

        /// <inheritdoc cref="RequestTakeScreenshotAsync"/>
        public async Task RequestTakeScreenshotAsync()
        {
            var args = new TakeScreenshotRequestEventArgs
            {
                LiveViewport = _currentRenderingStateProvider.CurrentState.LiveViewport,
            };

            // The screenshot itself is handled by subscribers; the args carry the live viewport of
            // the current state, which may be null when no session runs.
            await TakeScreenshotRequested.InvokeAsync(this, args);
        }

        /// <summary>
        /// Stores the provided file as new image in the active document.
        /// </summary>
        /// <param name="targetDocument">The cad document to store the screenshot in.</param>
        /// <param name="viewName">The name of the file</param>
        /// <param name="sourceFilename">The full path to the provided file.</param>
        public async Task StoreScreenshotAsync(ICadDocument targetDocument, string viewName, string sourceFilename)
        {
            // Sanitized before dispatching so the name needs no work inside the Revit context.
            var sanitizedViewName = RevitUtils.SanitizeElementName(viewName);
            await _dispatcher.InvokeAsync(() =>
            {
                var revitDocument = (Documents.RevitDocument)targetDocument;
                revitDocument.VerifyAccess();

                var document = revitDocument.Document;
                // The created image view is an edit by the plugin itself and must not be reported
                // to the sync as a user change.
                using (_documentChangeIgnorer.StartIgnoring())
                {
                    using var transaction = new SafeTransaction(document,
                        Commands_DocumentScreenshot_Title);
                    var imageView = RevitMultiVersion.CreateImageView(document, sourceFilename);
                    // The seconds-resolution timestamp keeps names distinct, e.g. "Kitchen
                    // 2024-05-01-14-30-05 (Eltador)".
                    imageView.Name = $"{sanitizedViewName} {DateTime.Now:yyyy-MM-dd-HH-mm-ss} (Eltador)";
                    transaction.Commit();
                }
            });
        }
    }
}
