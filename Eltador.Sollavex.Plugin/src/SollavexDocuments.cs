/*
 * Keeps a list of wrapped documents in step with the host's document API and turns each change
 * into paired before and after events. The constructor routes every API DocumentChanged to
 * HandleDocumentChange. The helpers here diff the old and new id sets, close, open or update
 * wrappers in _documents, and return the EventArgs they produce. RaiseEarlyEvents then fires the
 * matching "-ing" events synchronously, and RaiseEventsAsync fires the "-ed" events; both go
 * through the logger-taking InvokeAndCatch helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Dispatching;
using Eltador.Sollavex.Plugin.Models;
using Document = Eltador.Sollavex.Plugin.Models.Document;

namespace Eltador.Sollavex.Plugin
{
    public partial class SollavexDocuments : ISollavexDocuments, ICadDocuments
    {
        private readonly IWrappedDocumentApi _documentApi;
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds only documents that were active when first seen, since OpenDocuments wraps no
        /// inactive document.
        /// </summary>
        private readonly List<SollavexDocument> _documents = new List<SollavexDocument>();

        private SollavexDocument _activeDocument;

        /// <inheritdoc />
        public ICadDocument ActiveDocument => _activeDocument;

        /// <inheritdoc />
        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanging;
        /// <inheritdoc />
        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
        /// <inheritdoc />
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpening;
        /// <inheritdoc />
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        /// <inheritdoc />
        public event EventHandler<DocumentClosedEventArgs> DocumentClosing;
        /// <inheritdoc />
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        /// <inheritdoc />
        public event EventHandler<DocumentRenamedEventArgs> DocumentRenaming;
        /// <inheritdoc />
        public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed;
        /// <inheritdoc />
        public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanging;
        /// <inheritdoc />
        public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged;

        public SollavexDocuments(
            IWrappedDocumentApi documentApi,
            ICadDispatcher cadDispatcher,
            ILogger logger
        )
        {
            _documentApi = documentApi;
            _cadDispatcher = cadDispatcher;
            _logger = logger;

            // From construction on, each API DocumentChanged is handled here, so changes made
            // before this point never reach _documents.
            documentApi.DocumentChanged += (sender, newDocumentEvent) => { HandleDocumentChange(newDocumentEvent); };
        }

        /// <inheritdoc />
        public ICadDocument[] GetAllDocuments() => _cadDispatcher.Invoke(() => _documents.Cast<ICadDocument>().ToArray());

        /// <summary>
        /// Each EventArgs goes to the "-ing" event matching its runtime type, in list order; any
        /// other type is skipped.
        /// </summary>
        private void RaiseEarlyEvents(IEnumerable<EventArgs> events)
        {
            foreach (var ea in events)
            {
                switch (ea)
                {
                    case DocumentClosedEventArgs dce:
                        DocumentClosing.InvokeAndCatch(this, dce, _logger);
                        break;
                    case DocumentOpenedEventArgs doe:
                        DocumentOpening.InvokeAndCatch(this, doe, _logger);
                        break;
                    case DocumentRenamedEventArgs dre:
                        DocumentRenaming.InvokeAndCatch(this, dre, _logger);
                        break;
                    case DocumentAccessChangedEventArgs dace:
                        DocumentAccessChanging.InvokeAndCatch(this, dace, _logger);
                        break;
                    case ActiveDocumentChangedEventArgs acea:
                        ActiveDocumentChanging.InvokeAndCatch(this, acea, _logger);
                        break;
                }
            }
        }

        private async Task RaiseEventsAsync(IEnumerable<EventArgs> events)
        {
            foreach (var ea in events)
            {
                // Each handler call is awaited before the next event starts, so the "-ed" events
                // keep the list's order.
                switch (ea)
                {
                    case DocumentClosedEventArgs dce:
                        await DocumentClosed.InvokeAndCatchAsync(this, dce, _logger);
                        break;
                    case DocumentOpenedEventArgs doe:
                        await DocumentOpened.InvokeAndCatchAsync(this, doe, _logger);
                        break;
                    case DocumentRenamedEventArgs dre:
                        await DocumentRenamed.InvokeAndCatchAsync(this, dre, _logger);
                        break;
                    case DocumentAccessChangedEventArgs dace:
                        await DocumentAccessChanged.InvokeAndCatchAsync(this, dace, _logger);
                        break;
                    case ActiveDocumentChangedEventArgs acea:
                        await ActiveDocumentChanged.InvokeAndCatchAsync(this, acea, _logger);
                        break;
                }
            }
        }

        /// <returns>Tuple where: <br/>
        /// Item1 is the set of IDs for documents that are opened. <br/>
        /// Item2 is the set of IDs for documents that were closed. <br/>
        /// Item3 is the set of IDs for the documents that remain open (but may have changed).  </returns>
        private static (int[] OpenedIds, int[] ClosedIds, int[] ChangedCandidateIds) DiffDocumentIds(int[] newIds, int[] oldIds)
        {
            // Except also drops duplicates. For new [1,2,3] and old [2,3,4], this gives opened
            // [1], closed [4] and candidates [2,3].
            var openedIds = newIds.Except(oldIds).ToArray();
            var closedIds = oldIds.Except(newIds).ToArray();
            // Removing the opened ids from the new ids leaves exactly the ids present in both
            // lists.
            var changedCandidateIds = newIds.Except(openedIds).ToArray();

            return (openedIds, closedIds, changedCandidateIds);
        }

        private List<EventArgs> CloseDocuments(int[] closedIds, List<SollavexDocument> oldDocuments)
        {
            var events = new List<EventArgs>();
            foreach (var documentId in closedIds)
            {
                // Single throws unless exactly one old wrapper has this id.
                var closedDocument = oldDocuments.Single(v => v.Document.Id == documentId);
                // CloseDocuments raises nothing itself: the wrapper is marked closed and removed
                // from _documents at once, and only its EventArgs is returned.
                closedDocument.Close();
                _documents.Remove(closedDocument);
                events.Add(new DocumentClosedEventArgs
                {
                    Document = closedDocument
                });
            }
            return events;
        }

        private List<EventArgs> OpenDocuments(int[] openedIds, Document[] newDocuments)
        {
            var events = new List<EventArgs>();
            foreach (var documentId in openedIds)
            {
                // New document was opened
                var openedDocument = newDocuments.Single(v => v.Id == documentId);
                // An inactive new document gets no wrapper and no DocumentOpened event.
                if (openedDocument.IsActive)
                {
                    var wrapped = new SollavexDocument(openedDocument, _documentApi);
                    _documents.Add(wrapped);
                    events.Add(new DocumentOpenedEventArgs
                    {
                        Document = wrapped
                    });
                }
            }
            return events;
        }

        private List<EventArgs> UpdateDocuments(int[] changedCandidateIds, Document[] newDocuments, List<SollavexDocument> oldDocuments)
        {
            var events = new List<EventArgs>();
            var accessChangedDocuments = new List<SollavexDocument>();
            foreach (var documentId in changedCandidateIds)
            {
                var newDocument = newDocuments.Single(v => v.Id == documentId);
                var oldDocument = oldDocuments.Single(v => v.Document.Id == documentId);
                // Captured before any swap, because a rename at the next step replaces the model,
                // and the access test would then compare the new state with itself. For example,
                // an active document that is renamed and deactivated still yields both a rename
                // and an access change.
                var wasActive = oldDocument.Document.IsActive;

                // Document was renamed
                if (oldDocument.Document.Filepath != newDocument.Filepath)
                {
                    // The wrapper object is kept and only its model is swapped, so references held
                    // elsewhere stay valid, and Name and Filepath now show the new path.
                    oldDocument.Document = newDocument;
                    events.Add(new DocumentRenamedEventArgs
                    {
                        Document = oldDocument
                    });
                }

                // Document access changed
                if (wasActive != newDocument.IsActive)
                {
                    // Only these two checks swap the model; a document whose path and active flag
                    // are both unchanged keeps its old model.
                    oldDocument.Document = newDocument;
                    accessChangedDocuments.Add(oldDocument);
                }
            }

            // All access changes go into one event placed after every rename event, and none is
            // added when nothing changed.
            if (accessChangedDocuments.Any())
            {
                events.Add(new DocumentAccessChangedEventArgs
                {
                    Documents = accessChangedDocuments.Cast<ICadDocument>().ToArray()
                });
            }

            return events;
        }
    }
}
