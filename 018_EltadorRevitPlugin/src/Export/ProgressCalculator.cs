/*
 * Tracks export progress over a 3D view, including linked models, and raises ProgressChanged with
 * the current document name and the finished and total element counts. The total is fixed at
 * construction. It is the raw element ids in the view plus each link instance's counted elements,
 * with counts cached per link type. The caller reports each finished element through OnElementEnd
 * and brackets each link with OnLinkBegin and OnLinkEnd. Updates are throttled to one per 200 ms,
 * except at link boundaries, which always update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using Eltador.Revit.Plugin.UpdateLogic;

namespace Eltador.Revit.Plugin.Export
{
    public class ProgressCalculator
    {
        public class ProgressEventArgs : EventArgs
        {
            public ProgressEventArgs(string currentDocument, int finished, int total)
            {
                CurrentDocument = currentDocument;
                Finished = finished;
                Total = total;
            }

            public string CurrentDocument { get; }

            public int Finished { get; }

            public int Total { get; }
        }

        public event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// Counts keyed by link type id, so several instances of one link type share a single
        /// entry.
        /// </summary>
        private readonly Dictionary<ElementId, int> _linkedProjectElementCounts;
        private readonly int _totalElementCount;
        private readonly Stopwatch _watch = new Stopwatch();

        private readonly View3D _view;
        private readonly DocumentElementCounter _documentElementCounter;

        private string _currentDocumentName;
        private int _finishedElementCount;
        private int _finishedElementsAfterLink;

        public ProgressCalculator(View3D view, DocumentElementCounter documentElementCounter)
        {
            _view = view;
            _documentElementCounter = documentElementCounter;
            _linkedProjectElementCounts = CountElementsInLinkedProjects(view, out int linkElementCount);
            _totalElementCount = CountRawElementsInView(view) + linkElementCount;
            _currentDocumentName = MainDocumentName;
            _watch.Restart();
        }

        private int CountRawElementsInView(View3D view) => new FilteredElementCollector(view.Document, view.Id).ToElementIds().Count;

        /// <summary>
        /// Sums per instance but counts per type. For example, two instances of one link type
        /// holding 500 elements count the link once yet add 1000 to the total. A link whose
        /// document is null adds nothing and gets no entry.
        /// </summary>
        private Dictionary<ElementId, int> CountElementsInLinkedProjects(View3D view, out int elementCountInside)
        {
            Dictionary<ElementId, int> elementCounts = new Dictionary<ElementId, int>();
            int totalElementCount = 0;
            foreach (RevitLinkInstance revitLinkInstance in new FilteredElementCollector(view.Document, view.Id).OfClass(typeof(RevitLinkInstance)).ToElements().Cast<RevitLinkInstance>().ToList())
            {
                ElementId linkTypeId = revitLinkInstance.GetTypeId();
                if (elementCounts.TryGetValue(linkTypeId, out int cachedElementCount))
                {
                    totalElementCount += cachedElementCount;
                }
                else
                {
                    Document document = revitLinkInstance.GetLinkDocument();
                    if (document != null)
                    {
                        int linkElementCount = _documentElementCounter.CountPossiblyVisibleElementsInDocument(document);
                        elementCounts[linkTypeId] = linkElementCount;
                        totalElementCount += linkElementCount;
                    }
                }
            }

            elementCountInside = totalElementCount;
            return elementCounts;
        }

        public void OnElementEnd(ElementId id)
        {
            _finishedElementCount++;

            // Events fire only once more than 200 ms have passed since the last update, so many
            // quick elements don't flood listeners.
            if (_watch.ElapsedMilliseconds > 200)
            {
                Update();
            }
        }

        public void OnLinkBegin(RevitLinkInstance link)
        {
            // An unknown link type leaves the count at 0, so the expected end equals the current
            // count.
            _linkedProjectElementCounts.TryGetValue(link.GetTypeId(), out int linkedProjectElementCount);
            _finishedElementsAfterLink = _finishedElementCount + linkedProjectElementCount;

            _currentDocumentName = link.GetLinkDocument().Title;
            Update();
        }

        public void OnLinkEnd()
        {
            // Sets rather than adds, so progress after a link matches its precomputed size however
            // many OnElementEnd calls happened inside it.
            _finishedElementCount = _finishedElementsAfterLink;
            _currentDocumentName = MainDocumentName;
            Update();
        }

        private void Update()
        {
            ProgressChanged?.Invoke(this, new ProgressEventArgs(_currentDocumentName, _finishedElementCount, _totalElementCount));
            _watch.Restart();
        }

        private string MainDocumentName => $"{_view.Document.Title} - {_view.Name}";
    }
}
