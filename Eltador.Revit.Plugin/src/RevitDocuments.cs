/*
 * Keeps wrappers for the open, non-linked Revit documents and tracks the active one, turning Revit
 * application and view events into Cad document events. The constructor subscribes to the Revit
 * events, and Load then picks up the documents that are already open. New wrappers are created
 * only in FindOrAdd. A close spans two Revit events, which are linked through _closingDocuments.
 * DocumentOpening and DocumentClosing are raised directly, while the other notifications are
 * queued on the synchronized event queue.
 */
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Async;
using Eltador.Cad.Documents;
using DocumentClosedEventArgs = Eltador.Cad.Documents.DocumentClosedEventArgs;
using DocumentOpenedEventArgs = Eltador.Cad.Documents.DocumentOpenedEventArgs;

namespace Eltador.Revit.Plugin
{
    public class RevitDocuments : ICadDocuments
    {
        private readonly UIApplication _uiApplication;
        private readonly ISynchronizedEventQueue _eventQueue;
        private readonly ILogger _logger;
        /// <summary>
        /// Wrappers in the order they were added. Get relies on there being at most one wrapper per
        /// Revit document, and FindOrAdd keeps that by looking before it adds.
        /// </summary>
        private readonly List<RevitDocument> _documents = new List<RevitDocument>();
        /// <summary>
        /// Holds wrappers captured in the closing handler, keyed by Revit's DocumentId, until the
        /// matching closed event removes them.
        /// </summary>
        private readonly Dictionary<int, RevitDocument> _closingDocuments = new Dictionary<int, RevitDocument>();

        public ICadDocument ActiveDocument { get; private set; }

        public ICadDocument[] GetAllDocuments()
        {
            // Returns a new array, so later opens and closes do not change what callers hold.
            return _documents.ToArray<ICadDocument>();
        }

        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpening;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosing;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;
        public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;

        public RevitDocuments(UIApplication uiApplication, ISynchronizedEventQueue eventQueue, ILogger logger)
        {
            this._uiApplication = uiApplication;
            this._eventQueue = eventQueue;
            this._logger = logger;
            uiApplication.Application.DocumentClosing += OnDocumentClosing;
            uiApplication.Application.DocumentClosed += (sender, args) => OnDocumentClosed(args);
            uiApplication.Application.DocumentSavedAs += (sender, args) => OnDocumentSavedAs(args);
            uiApplication.ViewActivated += (sender, args) => OnViewActivated(args);
        }

        public void Load()
        {
            foreach (var document in _uiApplication.Application.Documents)
            {
                // Linked documents should not be part of the list, thus we only consider non-linked documents until
                // there is a need for linked documents in the list.
                if (!document.IsLinked)
                {
                    FindOrAdd(document);
                }
            }

            // Once the list is filled, the active UI document is looked up among the wrappers. If
            // none matches, Get returns null, and SetActiveDocument does nothing while no document
            // is active yet.
            var activeUIDocument = _uiApplication.ActiveUIDocument;
            if (activeUIDocument != null)
            {
                SetActiveDocument(Get(activeUIDocument.Document));
            }
        }

        /// <summary>
        /// Documents that were never tracked, such as linked ones skipped in Load, return early and
        /// are never stored, so their closed event is ignored as well.
        /// </summary>
        private void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            var document = Get(e.Document);
            if (document == null)
            {
                return;
            }

            _closingDocuments[e.DocumentId] = document;

            // It is not safe to use the closing document after the handler and Revit may throw exceptions when trying
            // to obtain equality comparer on the Document (with RevitLookupPlugin).
            // Therefore, in the closed handler this closing document is used instead of calling the _documents.Get(e.Document).
        }

        private void OnDocumentClosed(Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
        {
            // A failed or cancelled close drops the stored wrapper and leaves the list and the
            // active document unchanged.
            if (e.Status != RevitAPIEventStatus.Succeeded)
            {
                _closingDocuments.Remove(e.DocumentId);
                return;
            }

            if (!_closingDocuments.TryGetValue(e.DocumentId, out var document))
            {
                return;
            }

            _closingDocuments.Remove(e.DocumentId);
            // Remove the document before the notification because the notification may need to use the list of
            // documents.
            _documents.Remove(document);
            
            // DocumentClosing is raised at once through InvokeAndCatch and DocumentClosed is
            // queued after it, both with the same args object. Both happen only after the close
            // succeeded.
            var args = new DocumentClosedEventArgs
            {
                Document = document
            };
            DocumentClosing.InvokeAndCatch(this, args, _logger);
            _eventQueue.Invoke(DocumentClosed, this, args);

            // Active state is cleared last, so its ActiveDocumentChanged with null is queued after
            // DocumentClosed.
            if (ActiveDocument == document)
            {
                SetActiveDocument(null);
            }
        }

        /// <summary>
        /// Linear search using Document.Equals. Returns null when no wrapper matches and throws if
        /// more than one does.
        /// </summary>
        public RevitDocument Get(Autodesk.Revit.DB.Document document)
        {
            return _documents.SingleOrDefault(x => x.Document.Equals(document));
        }

        private void OnDocumentSavedAs(DocumentSavedAsEventArgs e)
        {
            if (e.Status != RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            // A document not seen before is added here, so its opened events come before the
            // rename notification.
            var document = FindOrAdd(e.Document);
            // Called before DocumentRenamed is queued, so handlers see the wrapper after this
            // update.
            document.UpdateProperties();

            var args = new DocumentRenamedEventArgs
            {
                Document = document
            };
            _eventQueue.Invoke(DocumentRenamed, this, args);
        }

        private void OnViewActivated(ViewActivatedEventArgs e)
        {
            if (e.Status != RevitAPIEventStatus.Succeeded)
            {
                return;
            }

            // Activating a view in a document opened after Load registers that document here.
            var document = FindOrAdd(e.Document);
            SetActiveDocument(document);
        }

        private void SetActiveDocument(ICadDocument document)
        {
            // Reference comparison, so activating another view of the same document raises no
            // event.
            if (ActiveDocument == document)
            {
                return;
            }

            ActiveDocument = document;
            var args = new ActiveDocumentChangedEventArgs
            {
                ActiveDocument = document
            };
            _eventQueue.Invoke(ActiveDocumentChanged, this, args);
        }

        private RevitDocument FindOrAdd(Autodesk.Revit.DB.Document document)
        {
            var revitDocument = Get(document);

            if (revitDocument == null)
            {
                revitDocument = new RevitDocument(document);
                var args = new DocumentOpenedEventArgs
                {
                    Document = revitDocument
                };
                // DocumentOpening runs before the wrapper joins the list and DocumentOpened is
                // queued after it, both with the same args.
                DocumentOpening.InvokeAndCatch(this, args, _logger);
                _documents.Add(revitDocument);
                _eventQueue.Invoke(DocumentOpened, this, args);
            }

            return revitDocument;
        }
    }
}
