/*
 * Handles screenshots of the live rendering. A request raises TakeScreenshotRequested with the
 * live viewport from the current rendering state. Storing a screenshot turns the image file into a
 * named image view in the target Revit document. This runs on the Revit API dispatcher inside one
 * transaction that is wrapped in the change ignorer's scope.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Revit.Plugin;
using Eltador.Revit.Plugin.Revit;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Represents the Revit rendering screenshots.
    /// </summary>
    public class RevitStoredRenderings : ICadStoredRenderings
    {
        private readonly CurrentRenderingStateProvider _currentRenderingStateProvider;
        private readonly RevitApiDispatcher _apiDispatcher;
        private readonly UpdateLogic.DocumentChangeIgnorer _documentChangeIgnorer;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitStoredRenderings" /> class.
        /// </summary>
        /// <param name="currentRenderingStateProvider">The <see cref="CurrentRenderingStateProvider" />.</param>
        /// <param name="apiDispatcher">The <see cref="RevitApiDispatcher" />.</param>
        /// <param name="documentChangeIgnorer">The <see cref="Eltador.Revit.Plugin.UpdateLogic.DocumentChangeIgnorer" />.</param>
        public RevitStoredRenderings(
            CurrentRenderingStateProvider currentRenderingStateProvider, 
            RevitApiDispatcher apiDispatcher,
            UpdateLogic.DocumentChangeIgnorer documentChangeIgnorer)
        {
            _currentRenderingStateProvider = currentRenderingStateProvider;
            _apiDispatcher = apiDispatcher;
            _documentChangeIgnorer = documentChangeIgnorer;
        }

        /// <inheritdoc />
        public event EventHandler<TakeScreenshotRequestEventArgs> TakeScreenshotRequested;

        /// <inheritdoc />
        public async Task RequestTakeScreenshotAsync()
        {
            var args = new TakeScreenshotRequestEventArgs { LiveViewport = _currentRenderingStateProvider.CurrentState.LiveViewport };

            await TakeScreenshotRequested.InvokeAsync(this, args);
        }

        /// <inheritdoc />
        public async Task StoreScreenshotAsync(ICadDocument targetDocument, string viewName, string sourceFilename)
        {
            // The name is sanitized by RevitUtils before the dispatcher call, and the result
            // becomes the prefix of the image view's name.
            var sanitizedViewName = RevitUtils.SanitizeElementName(viewName);

            await _apiDispatcher.InvokeAsync(
            () =>
            {
                var document = (RevitDocument)targetDocument;
                    
                document.VerifyAccess();

                var uiDocument = document.Document;

                // The ignorer scope encloses the transaction. Nested using blocks dispose in
                // reverse order, so the transaction is disposed, after the commit, before ignoring
                // stops.
                using (_documentChangeIgnorer.StartIgnoring())
                using (var transaction = new SafeTransaction(uiDocument, Eltador.Localization.Revit.Commands_DocumentScreenshot_Title))
                {
                    var imageView = RevitMultiVersion.CreateImageView(uiDocument, sourceFilename);
                    // The timestamp with second resolution keeps names unique, for example "Lobby
                    // 2024-03-05-14-07-09 (Eltador)"; two saves within the same second would
                    // collide.
                    imageView.Name = $"{sanitizedViewName} {DateTime.Now:yyyy-MM-dd-HH-mm-ss} (Eltador)";

                    // Commit is the last step. If creating or naming the view throws, Commit is
                    // not reached and the transaction is disposed without it.
                    transaction.Commit();
                }
                
                }, DispatchSource.External);
        }
    }
}
