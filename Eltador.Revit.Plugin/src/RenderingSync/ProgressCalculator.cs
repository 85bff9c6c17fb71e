/*
 * Reports export progress as a finished element count against a total fixed at construction: the
 * elements collected in the host view plus, for each link instance in it, a possibly-visible
 * element count of its linked document. Link counts are cached by link type, so each type's
 * document is counted once and the count is added once per instance. OnElementEnd raises
 * ProgressChanged at most about every 200 ms, while OnLinkBegin and OnLinkEnd switch the reported
 * document name and raise it at once; at link end the finished count jumps to the value
 * precomputed at link begin.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;

namespace Eltador.Revit.Plugin.RenderingSync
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
		/// Keyed by link type id; links with no loaded document get no entry.
		/// </summary>
		private readonly Dictionary<ElementId, int> _linkedProjectElementCounts;
		private readonly int _totalElementCount;
		private readonly View3D _view;
		private readonly DocumentElementCounter _documentElementCounter;
		private string _currentDocumentName;
		private int _finishedElementCount;
		private int _finishedElementsAfterLink;
		private readonly Stopwatch _watch = new Stopwatch();

		public ProgressCalculator(View3D view, DocumentElementCounter documentElementCounter)
		{
			_view = view;
			_documentElementCounter = documentElementCounter;
			_linkedProjectElementCounts = CountElementsInLinkedProjects(view, out int elementCountInside);
			_totalElementCount = CountRawElementsInView(view) + elementCountInside;
			_currentDocumentName = MainDocumentName;
			_watch.Restart();
		}

		private int CountRawElementsInView(View3D view)
		{
			var c = new FilteredElementCollector(view.Document, view.Id);
			return c.ToElementIds().Count;
		}

		private Dictionary<ElementId, int> CountElementsInLinkedProjects(View3D view, out int elementCountInside)
		{
			var countById = new Dictionary<ElementId, int>();
			var count = 0;
			var c = new FilteredElementCollector(view.Document, view.Id);
			var links = c.OfClass(typeof(RevitLinkInstance)).ToElements().Cast<RevitLinkInstance>().ToList();
			foreach (var link in links)
			{
				var typeId = link.GetTypeId();
				// Example: two instances of one link type whose document counts 500 elements add
				// 1000 to the total.
				if (countById.TryGetValue(typeId, out var linkOfTypeCount))
				{
					// This is a link that has the same document as another link, so we can reuse the element count
					count += linkOfTypeCount;
					continue;
				}

				var linkDocument = link.GetLinkDocument();
				// A link without a loaded document adds nothing and gets no entry, so OnLinkBegin
				// later treats it as 0 elements.
				if (linkDocument != null)
				{
					int linkCount = _documentElementCounter.CountPossiblyVisibleElementsInDocument(linkDocument);
					countById[typeId] = linkCount;
					count += linkCount;
				}
			}

			elementCountInside = count;
			return countById;
		}

		public void OnElementEnd(ElementId id)
		{
			_finishedElementCount++;
			if (_watch.ElapsedMilliseconds > 200)
				Update();
		}

		public void OnLinkBegin(RevitLinkInstance link)
		{
			// finishedCount stays 0 when the link type has no entry.
			_linkedProjectElementCounts.TryGetValue(link.GetTypeId(), out int finishedCount);
			// Example: 120 elements finished and a 500-element link give 620, which OnLinkEnd sets
			// however many OnElementEnd calls happen inside the link.
			_finishedElementsAfterLink = _finishedElementCount + finishedCount;
			_currentDocumentName = link.GetLinkDocument().Title;
			Update();
		}

		public void OnLinkEnd()
		{
			_finishedElementCount = _finishedElementsAfterLink;
			_currentDocumentName = MainDocumentName;
			Update();
		}

		void Update()
		{
			ProgressChanged?.Invoke(this, new ProgressEventArgs(_currentDocumentName, _finishedElementCount, _totalElementCount));
			// Restarting after every event, forced ones included, starts a new 200 ms window for
			// OnElementEnd.
			_watch.Restart();
		}

		/// <summary>
		/// Example: a document titled Tower with view 3D Export gives "Tower - 3D Export".
		/// </summary>
		private string MainDocumentName => _view.Document.Title + " - " + _view.Name;
	}
}
