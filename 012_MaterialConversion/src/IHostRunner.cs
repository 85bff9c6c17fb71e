/*
 * Keeps a list of open Revit documents and tracks which one is active, raising its own events when
 * entries are created or removed or the active one changes. Closing is handled in two steps: the
 * entry is captured by document id while closing, and removed only when the later closed event
 * reports success. Save-as and view activation create entries on demand. InitializeAsync registers
 * the documents that are already open and the current active one.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MaterialConversion
{
    public class IHostRunner : IDocumentRegistry
    {
        private readonly UIApplication _uiApplication;
        private readonly Logger _logger;
        private readonly List<DocumentInfo> _entries = new List<DocumentInfo>();
        /// <summary>
        /// Pending closes keyed by document id, because the closed handler looks entries up only by
        /// id.
        /// </summary>
        private readonly Dictionary<int, DocumentInfo> _closingEntries = new Dictionary<int, DocumentInfo>();
        private DocumentKey _activeDocument;

        public IHostRunner(UIApplication uiApplication, ITaskScheduler scheduler, Logger logger)
        {
            _uiApplication = uiApplication;
            _logger = logger;
            // Only closing is handled inline rather than queued on the scheduler, since FindEntry
            // needs args.Document to find the entry.
            uiApplication.Application.DocumentClosing += OnDocumentClosing;
            uiApplication.Application.DocumentClosed += (sender, args) => scheduler.ExecuteAsync(() => OnDocumentClosedAsync(args));
            uiApplication.Application.DocumentSavedAs += (sender, args) => scheduler.ExecuteAsync(() => OnDocumentSavedAsAsync(args));
            uiApplication.ViewActivated += (sender, args) => scheduler.ExecuteAsync(() => OnViewActivatedAsync(args));
        }

        public DocumentKey ActiveDocument
        {
            get => _activeDocument;
            private set => _activeDocument = value;
        }

        public DocumentKey[] GetEntries() => _entries.ToArray();
        public event ChangedHandler2<ActiveDocumentArgs> ActiveDocumentChanged;
        public event EventHandler<DocumentSyncEventArgs> EntryCreated;
        public event ChangedHandler2<DocumentSyncEventArgs> EntryCreatedAsync;
        public event ChangedHandler2<DocumentRemovedArgs> EntryRemoved;

        public async Task InitializeAsync()
        {
            foreach (Document document in _uiApplication.Application.Documents)
                await GetOrCreateEntryAsync(document);
            if (_uiApplication.ActiveUIDocument != null) await SetActiveDocumentAsync(FindEntry(_uiApplication.ActiveUIDocument.Document));
        }
        private void OnDocumentClosing(object sender, DocumentClosingEventArgs args)
        {
            var entry = FindEntry(args.Document);
            if (entry == null) return;
            // A second closing for the same id overwrites the earlier pending entry.
            _closingEntries[args.DocumentId] = entry;
        }
        private async Task OnDocumentClosedAsync(DocumentClosedEventArgs args)
        {
            // A close that did not succeed drops the pending entry and leaves the document
            // registered.
            if (args.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded)
            {
                _closingEntries.Remove(args.DocumentId);
                return;
            }
            if (!_closingEntries.TryGetValue(args.DocumentId, out var entry)) return;
            _closingEntries.Remove(args.DocumentId);
            _entries.Remove(entry);
            await EventDispatcher.RaiseAsync(EntryRemoved, this, new DocumentRemovedArgs { Document = entry }, _logger);
            // Subscribers receive EntryRemoved before the active document is cleared to null, and
            // the clear happens only when the removed entry was active.
            if (ActiveDocument != entry) return;
            await SetActiveDocumentAsync(null);
        }
        /// <summary>
        /// SingleOrDefault throws if two entries match one document; GetOrCreateEntryAsync adds
        /// only after this returns null, which keeps at most one entry per document.
        /// </summary>
        public DocumentInfo FindEntry(Document document) => _entries.SingleOrDefault(entry => entry.Document.Equals(document));
        private async Task OnDocumentSavedAsAsync(DocumentSavedAsEventArgs args)
        {
            if (args.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded) return;
            // A document not yet tracked is registered first and then refreshed.
            await (await GetOrCreateEntryAsync(args.Document)).RefreshAsync(_logger);
        }
        private async Task OnViewActivatedAsync(ViewActivatedEventArgs args)
        {
            if (args.Status != Autodesk.Revit.DB.Events.RevitAPIEventStatus.Succeeded) return;
            await SetActiveDocumentAsync(await GetOrCreateEntryAsync(args.Document));
        }
        private async Task SetActiveDocumentAsync(DocumentKey document)
        {
            // Setting the same key again raises no ActiveDocumentChanged.
            if (ActiveDocument == document) return;
            ActiveDocument = document;
            await EventDispatcher.RaiseAsync(ActiveDocumentChanged, this, new ActiveDocumentArgs { ActiveDocument = document }, _logger);
        }
        private async Task<DocumentInfo> GetOrCreateEntryAsync(Document document)
        {
            var entry = FindEntry(document);
            if (entry == null)
            {
                entry = new DocumentInfo(document);
                var args = new DocumentSyncEventArgs { Document = entry };
                // Synchronous subscribers see the new entry before it is in the list; async
                // subscribers are called after it is added.
                EntryCreated?.Invoke(this, args);
                _entries.Add(entry);
                await EventDispatcher.RaiseAsync(EntryCreatedAsync, this, args, _logger);
            }
            return entry;
        }
    }
}
