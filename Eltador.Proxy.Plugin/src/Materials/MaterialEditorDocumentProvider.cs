/*
 * Keeps the Document property pointing at the document the material editor should work on. A
 * document from the viewport context takes priority and becomes null if it is closed or
 * inaccessible. Only when no viewport document exists does it fall back to the active document.
 * The value is recomputed at construction, on any viewport context property change, on
 * active-document changes, and when the currently held document closes.
 */
using System.Diagnostics.CodeAnalysis;
using Eltador.Cad.Documents;

namespace Eltador.Proxy.Plugin.Materials
{
    /// <summary>
    /// Provides the current active document.
    /// </summary>
    public class MaterialEditorDocumentProvider : ObservableObject
    {
        private readonly ICadDocuments _documents;
        private readonly ViewportContextProvider _viewportContextProvider;

        private ICadDocument _document;

        /// <summary>
        /// Gets the current document.
        /// </summary>
        public ICadDocument Document
        {
            get => _document;
            // Assigned through SetProperty so that ObservableObject's change notification applies
            // to Document.
            private set => SetProperty(ref _document, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialEditorDocumentProvider"/> class.
        /// </summary>
        public MaterialEditorDocumentProvider(ViewportContextProvider viewportContextProvider, ICadDocuments documents)
        {
            _viewportContextProvider = viewportContextProvider;
            // Any property change on the viewport provider triggers a recompute, not only changes
            // of Context.
            _viewportContextProvider.PropertyChanged += OnViewportContextChanged;
            _documents = documents;
            _documents.ActiveDocumentChanged += OnActiveDocumentChanged;
            _documents.DocumentClosed += DocumentsOnDocumentClosed;

            // Initial computation, so Document is set before any of the subscribed events fire.
            UpdateDocument();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Part of event handling contract")]
        private void OnViewportContextChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateDocument();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Part of event handling contract")]
        private void OnActiveDocumentChanged(object sender, ActiveDocumentChangedEventArgs e)
        {
            UpdateDocument();
        }

        [SuppressMessage("ReSharper", "UnusedParameter.Local", Justification = "Part of event handling contract")]
        private void DocumentsOnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // Closing a different document leaves Document unchanged; only closing the one
            // currently held causes a recompute.
            if (e.Document == Document)
            {
                UpdateDocument();
            }
        }

        private void UpdateDocument()
        {
            var document = _viewportContextProvider.Context?.Document;

            if (document != null)
            {
                // A viewport document that is closed or inaccessible yields null rather than
                // falling back to the active document.
                Document = document.IsClosed || !document.IsAccessible ? null : document;
                return;
            }

            // Reached only when there is no viewport context or it has no document; the active
            // document is taken without the closed or accessible checks.
            Document = _documents.ActiveDocument;
        }
    }
}
