/*
 * Counts elements while a 3D view is exported and raises throttled progress events. At
 * construction it totals the elements visible in the view plus, for each link instance placed
 * there, the count the element collector gives for that link's document, caching counts per link
 * type. ReportElement increments a running counter and fires only when more than 200 ms have
 * passed since the last event, while StartLink and Reset always fire. StartLink records where the
 * counter should land after the link, and Reset jumps to that value and restores the host title,
 * so each StartLink is meant to be followed by Reset.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Diagnostics;

namespace MaterialConversion
{
    public class ProgressTracker
    {
        /// <summary>
        /// Maps each link type id to the count returned for its link document; further instances of
        /// the same type reuse the cached number.
        /// </summary>
        private readonly Dictionary<ElementId, int> linkElementCounts;
        /// <summary>
        /// Fixed denominator passed as Total in every progress event.
        /// </summary>
        private readonly int exportableDocumentsCount;

        private readonly View3D view;
        private readonly ElementCollector exportableDocument;

        private string documentTitle;
        private int elementCounter;
        /// <summary>
        /// Counter value expected once the current link is done; StartLink sets it and Reset
        /// applies it.
        /// </summary>
        private int numberOfElements;
        private readonly Stopwatch stopWatch = new Stopwatch();

        public ProgressTracker(View3D view, ElementCollector exportableDocument)
        {
            this.view = view;
            this.exportableDocument = exportableDocument;
            int numberOfLinkElements;
            linkElementCounts = GetLinkElementCounts(view, out numberOfLinkElements);
            // Example: 500 elements in the view plus two instances of one link type whose document
            // counts 300 gives 500 + 300 + 300 = 1100.
            exportableDocumentsCount = GetNumberElements(view) + numberOfLinkElements;
            
            documentTitle = CombinedTitle;
            stopWatch.Restart();
        }

        public class ProgressEventArgs : EventArgs
        {
            public string CurrentDocument { get; }
            public int Finished { get; }
            public int Total { get; }

            public ProgressEventArgs(string document, int finished, int total)
            {
                CurrentDocument = document;
                Finished = finished;
                Total = total;
            }
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        private string CombinedTitle => view.Document.Title + StringResources.ReadString(4920) + view.Name;

        private int GetNumberElements(View3D view)
        {
            return new FilteredElementCollector(view.Document, view.Id).ToElementIds().Count;
        }

        private Dictionary<ElementId, int> GetLinkElementCounts(View3D view, out int documentCount)
        {
            var result = new Dictionary<ElementId, int>();
            var count = 0;
            foreach (RevitLinkInstance linkInstance in new FilteredElementCollector(view.Document, view.Id).OfClass(typeof(RevitLinkInstance)).ToElements().Cast<RevitLinkInstance>().ToList())
            {
                var typeId = linkInstance.GetTypeId();
                // A repeated type adds its cached count again, so every instance contributes while
                // the link document is counted once per type.
                if (result.TryGetValue(typeId, out int id))
                {
                    count += id;
                    continue;
                }

                var document = linkInstance.GetLinkDocument();
                // Instances without a loaded document add nothing and are not cached, so later
                // instances of that type try again.
                if (null != document)
                {
                    var documentId = exportableDocument.CountElements(document);
                    result[typeId] = documentId;
                    count += documentId;
                }
            }

            documentCount = count;
            return result;
        }

        public void ReportElement(ElementId id)
        {
            elementCounter++;
            // Throttles events from per-element calls to at most one per 200 ms window.
            if (stopWatch.ElapsedMilliseconds > 200)
            {
                FireEvent();
            }
        }
        
        public void StartLink(RevitLinkInstance instance)
        {
            int exportable = 0;
            // A type missing from the cache leaves exportable at 0, so the link adds nothing to
            // the target.
            linkElementCounts.TryGetValue(instance.GetTypeId(), out exportable);
            numberOfElements = elementCounter + exportable;
            documentTitle = instance.GetLinkDocument().Title;
            FireEvent();
        }

        public void Reset()
        {
            // Snaps the counter to the target from StartLink: if it was 400 and the link counted
            // 300, progress resumes at 700 however many elements the link actually reported.
            elementCounter = numberOfElements;
            documentTitle = CombinedTitle;
            FireEvent();
        }

        private void FireEvent()
        {
            // Copying the delegate first means a handler removed concurrently cannot null it
            // between the check and the call.
            var eventHandler = ProgressChanged;
            eventHandler?.Invoke(this, new ProgressEventArgs(documentTitle, elementCounter, exportableDocumentsCount));
            // Restarting here makes the 200 ms throttle count from the latest event, whichever
            // method raised it.
            stopWatch.Restart();
        }
    }


}
