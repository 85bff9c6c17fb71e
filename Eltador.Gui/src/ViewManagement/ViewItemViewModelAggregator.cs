/*
 * Builds the per-document view groups and a separate favorites list, and rebuilds both when
 * documents, views, the renderer's active document or the stored view data change. Every trigger
 * ends up in OnUpdateAggregationRequiredAsync. That method ignores requests while an editing
 * operation runs and folds overlapping requests into repeated passes of UpdateAggregationAsync.
 * Each pass clears both published collections and then rebuilds them from scratch. Expanded states
 * cached in ViewsByDocumentExpandedStates carry over from one pass to the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Comparers;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.EltadorViews;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.ViewManagement;

namespace Eltador.Gui.ViewManagement
{
	public class ViewItemViewModelAggregator : ObservableObject
	{
		private readonly ICadDocuments _documents;
		private readonly ICadViews _cadViews;
		private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;
		private readonly IEltadorViewDataManager _eltadorViewDataManager;
		private readonly AlphaNumericalComparer _alphaNumericalComparer;

		/// <summary>
		/// Counts rebuild requests: 0 means idle, 1 means one pass is running, and higher values
		/// mean more requests arrived during that pass.
		/// </summary>
		private int _updatesRequested;

		private IReadOnlyCollection<DocumentViewsGroup> _viewsByDocument;
		private IReadOnlyCollection<ViewItemViewModel> _favoritedViews;

		public bool FavoriteViewListIsExpanded { get; set; } = true;

		public IReadOnlyCollection<DocumentViewsGroup> ViewsByDocument
		{
			get => _viewsByDocument;
			private set => SetProperty(ref _viewsByDocument, value);
		}

		public IReadOnlyCollection<ViewItemViewModel> FavoritedViews
		{
			get => _favoritedViews;
			private set => SetProperty(ref _favoritedViews, value);
		}

		/// <summary>
		/// Keyed by document instance and kept across rebuilds, so each group comes back with the
		/// state it last had.
		/// </summary>
		public IDictionary<ICadDocument, bool> ViewsByDocumentExpandedStates { get; private set; } = new Dictionary<ICadDocument, bool>();

		/// <summary>
		/// The next rebuild reads this value through GetExpansionStateForDocument instead of
		/// falling back to the expanded default.
		/// </summary>
		public void CacheDocumentDisclosureExpandedState(ICadDocument document, bool isExpanded)
		{
			ViewsByDocumentExpandedStates[document] = isExpanded;
		}

		public ViewItemViewModelAggregator(ICadDocuments documents, ICadViews cadViews, IRendererActiveDocumentObserver rendererActiveDocumentObserver,
			IEltadorViewDataManager eltadorViewDataManager, ILanguagesProvider languagesProvider)
		{
			_documents = documents;
			_cadViews = cadViews;
			_rendererActiveDocumentObserver = rendererActiveDocumentObserver;
			_eltadorViewDataManager = eltadorViewDataManager;
			// One comparer orders documents, the views within each document, and the final groups
			// by name.
			_alphaNumericalComparer = new AlphaNumericalComparer(languagesProvider.ActiveLanguage, false);

			// The weak event managers keep these sources from holding the aggregator alive through
			// its subscriptions.
			PropertyChangedEventManager.AddHandler(_rendererActiveDocumentObserver, OnUpdateAggregationEvent, "Source");
			WeakEventManager<IEltadorViewDataManager, EventArgs>.AddHandler(_eltadorViewDataManager, "EltadorViewsDataChanged", OnUpdateAggregationEvent);
			PropertyChangedEventManager.AddHandler(_eltadorViewDataManager, EltadorViewDataManager_OnIsEditingOperationInProgressChanged, "IsEditingOperationInProgress");
			WeakEventManager<ICadDocuments, DocumentAccessChangedEventArgs>.AddHandler(_documents, "DocumentAccessChanged", OnUpdateAggregationEvent);
			WeakEventManager<ICadDocuments, DocumentOpenedEventArgs>.AddHandler(_documents, "DocumentOpened", OnUpdateAggregationEvent);
			WeakEventManager<ICadDocuments, DocumentRenamedEventArgs>.AddHandler(_documents, "DocumentRenamed", OnUpdateAggregationEvent);
			WeakEventManager<ICadDocuments, DocumentClosedEventArgs>.AddHandler(_documents, "DocumentClosed", OnUpdateAggregationEvent);
			WeakEventManager<ICadViews, ViewAddedEventArgs>.AddHandler(_cadViews, "ViewAdded", OnUpdateAggregationEvent);
			WeakEventManager<ICadViews, ViewChangedEventArgs>.AddHandler(_cadViews, "ViewChanged", OnUpdateAggregationEvent);
			WeakEventManager<ICadViews, ViewRemovedEventArgs>.AddHandler(_cadViews, "ViewRemoved", OnUpdateAggregationEvent);

			// The returned task is not awaited, so the constructor may return before the first
			// pass has finished.
			OnUpdateAggregationRequiredAsync();
		}

		private void EltadorViewDataManager_OnIsEditingOperationInProgressChanged(object sender, EventArgs e)
		{
			// Only the end of an editing operation triggers a rebuild, which picks up the changes
			// whose events were ignored while it ran.
			if (!_eltadorViewDataManager.IsEditingOperationInProgress)
			{
				OnUpdateAggregationRequiredAsync();
			}
		}

		private void OnUpdateAggregationEvent(object sender, AsyncEventArgs e)
		{
			// For async events, the rebuild task is handed to the event args so the code raising
			// the event can await it.
			e.AddAwaitedTask(OnUpdateAggregationRequiredAsync());
		}

		private void OnUpdateAggregationEvent(object sender, EventArgs e)
		{
			OnUpdateAggregationRequiredAsync();
		}

		private async Task OnUpdateAggregationRequiredAsync()
		{
			// Requests made during an editing operation are dropped rather than queued; the
			// handler above rebuilds once the operation ends.
			if (_eltadorViewDataManager.IsEditingOperationInProgress)
			{
				return;
			}

			// using a perfect loop here so we can update the collection that represents all views
			// without triggering an cyclical recursion each time we update that collection

			if (Interlocked.Increment(ref _updatesRequested) == 1)
			{
				// Only the caller that moves the counter from 0 to 1 runs this loop; later callers
				// just increment and return. For example, if a request arrives mid-pass, the
				// counter goes from 1 to 2, the decrement yields 1, and one more pass runs.
				do
				{
					try
					{
						// Resetting to 1 folds every request that arrived before this pass into
						// this single pass.
						Interlocked.Exchange(ref _updatesRequested, 1);

						await UpdateAggregationAsync();
					}
					catch
					{
						// Setting the counter back to 0 lets the next request start a new loop
						// instead of only incrementing the counter.
						Interlocked.Exchange(ref _updatesRequested, 0);
						throw;
					}
				} while (Interlocked.Decrement(ref _updatesRequested) > 0); //second call to OnUpdateAggregationRequired must not have happened
			}
		}

		private async Task UpdateAggregationAsync()
		{
			// Publishing null first raises change notifications, so bound lists drop the old items
			// while the awaits below run.
			ViewsByDocument = null;
			FavoritedViews = null;

			var viewsByDocument = new Dictionary<ICadDocument, DocumentViewsGroup>();
			var favoritedViews = new List<ViewItemViewModel>();

			// Only valid documents get a group, and they are visited in alphanumerical name order.
			foreach (var document in _documents.GetAllDocuments()
				.Where(d => d.IsValid())
				.OrderBy(d => d.Name, _alphaNumericalComparer))
			{
				var views = (await _cadViews.GetAllViewsAsync(document)).OrderBy(s => s.Name, _alphaNumericalComparer);

				// Every view that shares its name with another view in this document is marked,
				// not only the later occurrences.
				var collidingViews = new HashSet<ICadView>(GetViewsWithDuplicateNames(views));

				var viewVms = new List<ViewItemViewModel>();

				foreach (var view in views)
				{
					PresetReference? linkedPreset = default;

					if (_eltadorViewDataManager.TryGetLinkedSettingsPresetSource(view, out var linkedPresetSource))
					{
						linkedPreset = new PresetReference(linkedPresetSource.Identifier, linkedPresetSource.Name);
					}

					var sunPosition = default(EltadorAPI.TimeData?);
					if (_eltadorViewDataManager.TryGetSunPosition(view, out var sunPositionData))
					{
						sunPosition = ViewSunPositionConverter.ToTimeData(sunPositionData);
					}

					// Editing is enabled only for views whose document is the renderer's current
					// source and supports embedded data.
					var ownerDocument = _rendererActiveDocumentObserver.Source;
					var activeDocumentIsSame = ownerDocument != null && ownerDocument == view.Document && view.Document.IsValidAndSupportsEmbeddedData();
					var isFavorite = _eltadorViewDataManager.IsFavoriteView(view);
					var viewModel = new ViewItemViewModel(view, activeDocumentIsSame, collidingViews.Contains(view), isFavorite, linkedPreset, sunPosition);

					viewVms.Add(viewModel);
					if (isFavorite)
					{
						favoritedViews.Add(viewModel);
					}
				}

				// Reuses the cached state, moves one over from a closed document of the same name,
				// or defaults to expanded.
				var documentIsExpanded = GetExpansionStateForDocument(document);

				var group = new DocumentViewsGroup(document, viewVms, documentIsExpanded);

				viewsByDocument.Add(document, group);
			}

			var sourceDocumentItem = _rendererActiveDocumentObserver.Source;

			if (sourceDocumentItem != null)
			{
				// Adds an empty group for the renderer's source document when no group was built
				// at all, or when several documents exist and this one got no group, for example
				// because it failed IsValid.
				if (!viewsByDocument.Any() || IsMissingAmongSeveralDocuments(sourceDocumentItem))
				{
					// While this is a little cumbersome, we expand the default document view on opening a document view document for the first time
					var defaultDocumentExpandedState = GetExpansionStateForDocument(sourceDocumentItem); 

					var defaultGroup = new DocumentViewsGroup(sourceDocumentItem, new List<ViewItemViewModel>(), defaultDocumentExpandedState);
					viewsByDocument.Add(sourceDocumentItem, defaultGroup);
				}
			}

			// Sorting by project name places any added empty group among the other groups.
			ViewsByDocument = viewsByDocument.Values.OrderBy(v => v.ProjectName, _alphaNumericalComparer).ToArray();
			FavoritedViews = favoritedViews.ToArray(); // Sorting left out intentionally, favorites are sorted in order they were favorited

			bool IsMissingAmongSeveralDocuments(ICadDocument document)
			{
				// The count includes invalid documents that were skipped above.
				return _documents.GetAllDocuments().Length > 1 && !viewsByDocument.ContainsKey(document);
			}
		}

		private static IEnumerable<ICadView> GetViewsWithDuplicateNames(IEnumerable<ICadView> views)
		{
			return views.GroupBy(view => view.Name)
				.Where(viewGroup => viewGroup.Count() > 1)
				.SelectMany(viewGroup => viewGroup);
		}

		public static bool ViewPassesQueryFilter(string name, string query)
		{
			// A null or empty query matches every name; otherwise this is a case-insensitive
			// substring test, so "lev" matches "Level 2".
			return string.IsNullOrEmpty(query) || name.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) > -1;
		}

		private bool GetExpansionStateForDocument(ICadDocument document)
		{
			//First see if document already has recorded state for being expanded or not
			if (ViewsByDocumentExpandedStates.TryGetValue(document, out var documentIsExpanded))
			{
				return documentIsExpanded;
			}

			//Then see if valid document has recorded state, but document object in cache and/or the Dictionary is for invalid document instance
			var documentStateForSameProject = ViewsByDocumentExpandedStates.FirstOrDefault(d => d.Key.Name == document.Name && d.Key.IsClosed);

			// A default pair has a null key, so inequality means a closed document with the same
			// name was found. Its entry is re-keyed to the new instance, so the stale key does not
			// remain.
			if (!documentStateForSameProject.Equals(default(KeyValuePair<ICadDocument, bool>)))
			{
				ViewsByDocumentExpandedStates.Remove(documentStateForSameProject.Key);
				ViewsByDocumentExpandedStates.Add(document, documentStateForSameProject.Value);
				return documentStateForSameProject.Value;
			}

			// This is a new document we've not cached state for yet, so expand it by default
			ViewsByDocumentExpandedStates.Add(document, true);
			return true;
		}
	}
}
