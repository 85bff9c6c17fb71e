using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Documents;
using Eltador.Sollavex.Plugin.Api;

namespace Eltador.Sollavex.Plugin
{
    public partial class SollavexDocuments
    {
        /// <summary>
        /// Brings the wrapped documents in line with the host's list after a document event:
        /// closed, changed and opened documents in that order, then the active document; the
        /// "-ing" events are raised first, the "-ed" events after them.
        /// </summary>
        private void HandleDocumentChange(DocumentEventArgs args)
        {
            var newDocuments = args.Documents;
            var oldDocuments = _documents.ToList();
            var (openedIds, closedIds, changedCandidateIds) = DiffDocumentIds(
                newDocuments.Select(d => d.Id).ToArray(), oldDocuments.Select(d => d.Document.Id).ToArray());

            var events = new List<EventArgs>();
            events.AddRange(CloseDocuments(closedIds, oldDocuments));
            events.AddRange(UpdateDocuments(changedCandidateIds, newDocuments, oldDocuments));
            events.AddRange(OpenDocuments(openedIds, newDocuments));

            var activeDocument = _documents.FirstOrDefault(d => d.Document.IsActive);
            if (activeDocument != _activeDocument)
            {
                _activeDocument = activeDocument;
                events.Add(new ActiveDocumentChangedEventArgs { ActiveDocument = activeDocument });
            }

            if (events.Count == 0)
            {
                return;
            }

            RaiseEarlyEvents(events);
            _ = RaiseEventsAsync(events);
        }
    }
}
