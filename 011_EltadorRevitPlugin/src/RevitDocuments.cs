/*
 * Keeps one wrapper per open, non-linked Revit document and tracks which one is active, turning
 * Revit application and UI events into Eltador document events. The constructor subscribes to
 * Revit, and LoadAsync then fills the list from documents that are already open and sets the
 * active one. Documents seen later are wrapped lazily by FindOrAddAsync when a view is activated
 * or a document is saved under a new name. Closing takes two steps: DocumentClosing stores the
 * wrapper by document id, and DocumentClosed, which carries only the id, removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Cad.Documents;
using Eltador.Revit.Plugin.Revit;
using DocumentClosedEventArgs = Eltador.Cad.Documents.DocumentClosedEventArgs;
using DocumentOpenedEventArgs = Eltador.Cad.Documents.DocumentOpenedEventArgs;

namespace Eltador.Revit.Plugin
{
    /// <summary>
    /// Represents opened Revit documents.
    /// </summary>
    public class RevitDocuments : ICadDocuments
    {
        /// <summary>
        /// Holds one wrapper per Revit document. FindOrAddAsync adds a wrapper only after Get finds
        /// no match, which keeps the SingleOrDefault in Get from meeting duplicates.
        /// </summary>
        private readonly List<RevitDocument> _documents = new List<RevitDocument>();
        /// <summary>
        /// Holds wrappers waiting for DocumentClosed, keyed by Revit document id, because the
        /// closed event gives only the id and the document can no longer be matched there.
        /// </summary>
        private readonly Dictionary<int, RevitDocument> _closingDocuments = new Dictionary<int, RevitDocument>();
        private readonly UIApplication _uiApplication;
        private readonly ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitDocuments"/> class.
        /// </summary>
        /// <param name="uiApplication">The <see cref="UIApplication"/> to observe.</param>
        /// <param name="apiDispatcher">The <see cref="IRevitApiDispatcher"/>.</param>
        /// <param name="logger">The <see cref="ILogger"/>.</param>
        public RevitDocuments(UIApplication uiApplication, IRevitApiDispatcher apiDispatcher, ILogger logger)
        {
            _uiApplication = uiApplication;
            _logger = logger;

            // The closing handler runs directly, while the document still exists. The other three
            // handlers are passed to the dispatcher's ExecuteFromApiContext as async callbacks.
            uiApplication.Application.DocumentClosing += OnDocumentClosing;
            uiApplication.Application.DocumentClosed += (sender, args) => apiDispatcher.ExecuteFromApiContext(() => OnDocumentClosedAsync(args));
            uiApplication.Application.DocumentSavedAs += (sender, args) => apiDispatcher.ExecuteFromApiContext(() => OnDocumentSavedAsAsync(args));
            uiApplication.ViewActivated += (sender, args) => apiDispatcher.ExecuteFromApiContext(() => OnViewActivatedAsync(args));
        }

        /// <inheritdoc/>
        public ICadDocument ActiveDocument { get; private set; }

        /// <inheritdoc/>
        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;

        /// <inheritdoc/>
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpening;

        /// <inheritdoc/>
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        /// <inheritdoc/>
        public event EventHandler<DocumentClosedEventArgs> DocumentClosing;

        /// <inheritdoc/>
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;

        /// <inheritdoc/>
        public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;

        /// <inheritdoc/>
        public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;

        /// <summary>
        /// Loads all documents and all active UI documents.
        /// </summary>
        /// <returns>A task that represents this asynchronous operation.</returns>
        public async Task LoadAsync()
        {
            foreach (var document in _uiApplication.Application.Documents.Cast<Autodesk.Revit.DB.Document>())
            {
                // Linked models are skipped at load time, so they get no wrapper and raise no
                // DocumentOpened here.
                if (document.IsLinked)
                {
                    continue;
                }

                await FindOrAddAsync(document);
            }

            var activeUIDocument = _uiApplication.ActiveUIDocument;

            if (activeUIDocument != null)
            {
                // Get returns null if the active UI document has no wrapper, which would leave
                // ActiveDocument unchanged while it is still null.
                await SetActiveDocumentAsync(Get(activeUIDocument.Document));
            }
        }

        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            var document = Get(e.Document);

            if (document == null)
            {
                return;
            }

            // Assigning through the indexer replaces any earlier entry for the same id instead of
            // throwing.
            _closingDocuments[e.DocumentId] = document;
        }

        private async Task OnDocumentClosedAsync(Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
        {
            // A cancelled or failed close leaves the document open, so the pending entry is
            // dropped and the wrapper stays in the list.
            if (e.Status != RevitAPIEventStatus.Succeeded)
            {
                _closingDocuments.Remove(e.DocumentId);

                return;
            }

            // A document that had no wrapper at closing time was never recorded, so its close is
            // ignored here.
            if (!_closingDocuments.TryGetValue(e.DocumentId, out var closedDocument))
            {
                return;
            }

            _closingDocuments.Remove(e.DocumentId);
            _documents.Remove(closedDocument);

            var args = new DocumentClosedEventArgs { Document = closedDocument };

            DocumentClosing.InvokeAndCatch(this, args, _logger);
            await DocumentClosed.InvokeAndCatchAsync(this, args, _logger);

            // Clears ActiveDocument, which raises ActiveDocumentChanged with null, only when the
            // closed document was the active one.
            if (ActiveDocument == closedDocument)
            {
                await SetActiveDocumentAsync(null);
            }
        }

        /// <summary>
        /// Gets the given Revit document or null if the given document does not exist.
        /// </summary>
        /// <param name="document">The document to get.</param>
        /// <returns>The given Revit document.</returns>
        public RevitDocument Get(Autodesk.Revit.DB.Document document)
        {
            // Searches the list linearly using Revit document equality. It returns null when
            // nothing matches and throws if two wrappers hold the same document.
            return _documents.SingleOrDefault(x => x.Document.Equals(document));
        }

        private async Task OnDocumentSavedAsAsync(DocumentSavedAsEventArgs e)
        {
            if (e.Status != RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            // A save-as may target a document not seen yet, so the document is wrapped first and
            // its properties are refreshed before DocumentRenamed is raised.
            var document = await FindOrAddAsync(e.Document);

            document.UpdateProperties();

            await DocumentRenamed.InvokeAndCatchAsync(this, new DocumentRenamedEventArgs { Document = document }, _logger);
        }

        private async Task OnViewActivatedAsync(ViewActivatedEventArgs e)
        {
            if (e.Status != RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            // Activating a view in an unknown document registers that document before it becomes
            // active.
            var document = await FindOrAddAsync(e.Document);

            await SetActiveDocumentAsync(document);
        }

        private async Task SetActiveDocumentAsync(ICadDocument document)
        {
            // This is a reference comparison, so setting the same wrapper again raises no event.
            // Repeated ViewActivated events within one document therefore notify only once.
            if (ActiveDocument == document)
            {
                return;
            }

            ActiveDocument = document;

            await ActiveDocumentChanged.InvokeAndCatchAsync(this, new ActiveDocumentChangedEventArgs { ActiveDocument = document }, _logger);
        }

        private async Task<RevitDocument> FindOrAddAsync(Autodesk.Revit.DB.Document document)
        {
            var revitDocument = Get(document);

            if (revitDocument == null)
            {
                revitDocument = new RevitDocument(document);

                var args = new DocumentOpenedEventArgs { Document = revitDocument };

                // DocumentOpening fires before the wrapper is in the list, so its handlers cannot
                // find it through Get or GetAllDocuments; DocumentOpened fires after it is added.
                // Unlike the other events, DocumentOpening is invoked directly and not through
                // InvokeAndCatchAsync with the logger.
                DocumentOpening?.Invoke(this, args);
                _documents.Add(revitDocument);
                await DocumentOpened.InvokeAndCatchAsync(this, args, _logger);
            }

            return revitDocument;
        }

        /// <inheritdoc/>
        public ICadDocument[] GetAllDocuments() => _documents.ToArray();
    }
}
