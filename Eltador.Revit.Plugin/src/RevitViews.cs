/*
 * Keeps, for each open document, the set of RevitView wrappers for its 3D views and keeps that set
 * in step with Revit. The set is filled when a document opens and dropped when it closes. It is
 * reconciled on each document change and after a successful worksharing sync or reload, raising
 * ViewAdded, ViewRemoving, ViewRemoved and ViewChanged as views appear, disappear or are renamed.
 * If the view being rendered is deleted, live updates are blocked until the rendering state moves
 * to another view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Eltador.Async;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using static Eltador.Localization.Revit;
using Eltador.Revit.Plugin.Revit;
using Eltador.Threading;

namespace Eltador.Revit.Plugin;

public class RevitViews : ICadViews
{
	/// <summary>
	/// Indexed directly throughout, so asking about a document that was never opened here throws
	/// KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<ICadDocument, HashSet<RevitView>> _allViews = new Dictionary<ICadDocument, HashSet<RevitView>>();

	private readonly RevitDocuments _documents;

	private readonly ICadDispatcher _dispatcher;

	private readonly RevitViewFactory _viewFactory;

	private readonly CurrentRenderingStateProvider _renderingStateProvider;

	private readonly ISynchronizedEventQueue _eventQueue;

	private readonly ViewEditor _viewEditor;

	/// <summary>
	/// The rendered view most recently deleted in Revit; while it is set, live updates stay
	/// blocked.
	/// </summary>
	private RevitView? _lastRemovedExportedView;

	public bool SupportsApiViewEditing => true;

	public event EventHandler<ViewAddedEventArgs>? ViewAdded;

	public event EventHandler<ViewRemovedEventArgs>? ViewRemoving;

	public event EventHandler<ViewRemovedEventArgs>? ViewRemoved;

	public event EventHandler<ViewChangedEventArgs>? ViewChanged;

	public event EventHandler<OpenViewPanelRequestedEventArgs>? OpenViewPanelRequested;

	public RevitViews(RevitDocuments documents, UIApplication uiApplication, ICadDispatcher dispatcher, ViewEditor viewEditor, RevitViewFactory viewFactory, CurrentRenderingStateProvider renderingStateProvider, ISynchronizedEventQueue eventQueue)
	{
		_documents = documents;
		_dispatcher = dispatcher;
		_viewEditor = viewEditor;
		_viewFactory = viewFactory;
		_renderingStateProvider = renderingStateProvider;
		_eventQueue = eventQueue;
		_renderingStateProvider.CurrentStateChanged += OnCurrentRenderingStateChanged;
		_documents.DocumentOpening += OnDocumentOpening;
		_documents.DocumentClosing += OnDocumentClosing;
		// Sync with central and reload latest share one reconciliation, since either can bring
		// view changes in from the central model.
		uiApplication.Application.DocumentSynchronizedWithCentral += delegate(object _, DocumentSynchronizedWithCentralEventArgs args)
		{
			OnDocumentWorksharingSync(args.Document, args.Status);
		};
		RevitMultiVersion.SubscribeDocumentReloadedLatest(uiApplication.Application, delegate(object _, DocumentReloadedLatestEventArgs args)
		{
			OnDocumentWorksharingSync(args.Document, args.Status);
		});
		uiApplication.Application.DocumentChanged += delegate(object _, DocumentChangedEventArgs args)
		{
			OnDocumentChanged(args);
		};
	}

	public async Task RequestOpenViewPanelAsync(OpenViewPanelRequestedEventArgs eventArgs)
	{
		await EventHandlerExtensions.InvokeAsync(this.OpenViewPanelRequested, (object)this, eventArgs);
	}

	public Task<ICadView[]> GetAllViewsAsync(ICadDocument document)
	{
		// The set is copied into an array inside the dispatcher call, so callers get a snapshot
		// rather than the live set.
		return _dispatcher.InvokeAsync(() => _allViews[document].ToArray<ICadView>());
	}

	public Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState)
	{
		return Task.FromResult(true);
	}

	public Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
	{
		ViewNameValidationResult result;
		// Validity depends only on NamingUtils.IsValidName; a failing name gets the
		// invalid-characters message.
		if (!NamingUtils.IsValidName(name))
		{
			result = new ViewNameValidationResult();
			result.IsNameValid = false;
			result.ErrorMessage = InvalidName_InvalidCharactersError_Body;
		}
		else
		{
			result = new ViewNameValidationResult();
			result.IsNameValid = true;
		}
		return Task.FromResult(result);
	}

	public async Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName)
	{
		await _dispatcher.InvokeAndFlushAsync(_eventQueue, delegate
		{
            // The new view is based on the view currently being rendered, which must be a
            // RevitView; VerifyAccess makes the call throw if that view was deleted.
            RevitView? currentState = (RevitView?)_renderingStateProvider.CurrentState.RenderedView;
			currentState.VerifyAccess();

			var document = (RevitDocument)viewportSnapshot.Document;
			_viewEditor.CreateView(document.Document, currentState.View3D, viewName, viewportSnapshot.Camera, viewportSnapshot.SunPosition);
		});
	}

	public RevitView? Get(View3D view3D)
	{
		RevitDocument revitDocument = _documents.Get(view3D.Document);
		// Returns null when no wrapper has this element id.
		return _allViews[revitDocument].SingleOrDefault((RevitView v) => v.View3D.Id == view3D.Id);
	}

	private void OnCurrentRenderingStateChanged(object? sender, RenderingState e)
	{
		// Reference comparison: once rendering has moved to any view other than the deleted one,
		// the block set in OnDocumentChanged is lifted.
		if (_lastRemovedExportedView != null && _lastRemovedExportedView != e.RenderedView)
		{
			_lastRemovedExportedView = null;
			e.LiveViewport?.SetAreLiveUpdatesBlockedByCad(_eventQueue, false);
		}
	}

	private void OnDocumentOpening(object? sender, DocumentOpenedEventArgs e)
	{
		RevitDocument revitDocument = (RevitDocument)e.Document;
		// Every 3D view of the document is wrapped on open. Dictionary.Add throws if the same
		// document is opened twice without closing.
		List<RevitView> value = (from v in revitDocument.Document.GetAll3DViews()
			select _viewFactory.CreateView(revitDocument, v)).ToList();
		_allViews.Add(revitDocument, new HashSet<RevitView>(value));
	}

	private void OnDocumentClosing(object? sender, DocumentClosedEventArgs e)
	{
		// Wrappers are dropped without raising ViewRemoving or ViewRemoved.
		_allViews.Remove(e.Document);
	}

	private void OnDocumentWorksharingSync(Document document, RevitAPIEventStatus status)
	{
		// Failed or cancelled syncs leave the view set untouched.
		if (status != RevitAPIEventStatus.Succeeded)
		{
			return;
		}
		RevitDocument revitDocument = _documents.Get(document);
		HashSet<RevitView> oldViews = _allViews[revitDocument];
		View3D[] threeDViews = document.GetAll3DViews();
		// A wrapper counts as removed when its element is invalid or its id no longer appears
		// among the document's 3D views. Example: wrappers for ids 10, 11 and 12 against document
		// views 11, 12 and 13 mark 10 as removed.
		RevitView[] array = oldViews.Where((RevitView v) => !v.View3D.IsValidObject || threeDViews.All((View3D threeD) => threeD.Id != v.View3D.Id)).ToArray();
		RemoveViews(oldViews, array);
		// Renames are checked only on the survivors, so deleted views never raise ViewChanged.
		UpdateViews(oldViews.ToArray());
		// Compared against the survivors after removal; continuing the example, only 13 is new and
		// gets wrapped.
		View3D[] addedViews = threeDViews.Where((View3D threeD) => oldViews.All((RevitView v) => threeD.Id != v.View3D.Id)).ToArray();
		AddViews(revitDocument, addedViews);
	}

	private void UpdateViews(RevitView[] views)
	{
		foreach (RevitView revitView in views)
		{
			// Only an actual change of the cached name raises ViewChanged, and the event carries
			// the old name.
			string name = revitView.Name;
			revitView.RefreshProperties();
			if (revitView.Name != name)
			{
				ViewChangedEventArgs e = new ViewChangedEventArgs
				{
					OldName = name,
					View = revitView
				};
				_eventQueue.Invoke(this.ViewChanged, this, e);
			}
		}
	}

	private void OnDocumentChanged(DocumentChangedEventArgs args)
	{
		Document document = args.GetDocument();
		RevitDocument? revitDocument = _documents.Get(document);
		// Documents not tracked by RevitDocuments are ignored.
		if (revitDocument == null)
		{
			return;
		}
		HashSet<RevitView> cadViews = _allViews[revitDocument];
		RevitView[] array = EvaluateRemovedViews(cadViews);
		RevitView[] array2 = EvaluateModifiedViews(args, cadViews);
		View3D[] array3 = EvaluateAddedView3Ds(args, document);
		// Returns early when no tracked view changed, leaving any rendering block as it is.
		if (!array.Any() && !array2.Any() && !array3.Any())
		{
			return;
		}
		// At most one removed wrapper can equal the single rendered view.
		RevitView revitView = array.FirstOrDefault(IsExported);
		if (revitView != null)
		{
			_lastRemovedExportedView = revitView;
			ILiveViewport liveViewport = _renderingStateProvider.CurrentState.LiveViewport;
			// The block is published to the event queue rather than awaited here.
			// OnCurrentRenderingStateChanged lifts it later.
			_eventQueue.Publish(async delegate
			{
				await liveViewport.SetAreLiveUpdatesBlockedByCadAsync(true);
			});
		}
		RemoveViews(cadViews, array);
		UpdateViews(array2);
		AddViews(revitDocument, array3);
	}

	private bool IsExported(RevitView revitView)
	{
		return _renderingStateProvider.CurrentState.RenderedView == revitView;
	}

	private RevitView[] EvaluateRemovedViews(HashSet<RevitView> cadViews)
	{
		// A wrapper whose Revit element was deleted no longer passes IsValid.
		return cadViews.Where((RevitView v) => !v.IsValid()).ToArray();
	}

	private static RevitView[] EvaluateModifiedViews(DocumentChangedEventArgs e, HashSet<RevitView> cadViews)
	{
		// Only modified View3D elements count. Wrappers with invalid elements are filtered out
		// before their Id is read.
		ICollection<ElementId> modifiedIds = e.GetModifiedElementIds(new ElementClassFilter(typeof(View3D)));
		return (from view in cadViews
			where view.View3D.IsValidObject && modifiedIds.Contains(view.View3D.Id)
			select view).ToArray();
	}

	private static View3D[] EvaluateAddedView3Ds(DocumentChangedEventArgs e, Document document)
	{
		// Element ids that do not resolve to a View3D are dropped by OfType, and views that fail
		// IsValidEltadorView are never wrapped.
		return (from element in e.GetAddedElementIds(new ElementClassFilter(typeof(View3D))).Select(document.GetElement).OfType<View3D>()
			where ViewUtils.IsValidEltadorView(element)
			select element).ToArray();
	}

	/// <summary>
	/// Each view leaves the set first. ViewRemoving is then raised directly, so its handlers run
	/// within this call, while ViewRemoved goes through the event queue.
	/// </summary>
	private void RemoveViews(HashSet<RevitView> viewContainer, RevitView[] removedViews)
	{
		foreach (RevitView revitView in removedViews)
		{
			viewContainer.Remove(revitView);
			ViewRemovedEventArgs e = new ViewRemovedEventArgs
			{
				View = revitView
			};
			this.ViewRemoving?.Invoke(this, e);
			_eventQueue.Invoke(this.ViewRemoved, this, e);
		}
	}

	private void AddViews(ICadDocument document, View3D[] addedViews)
	{
		HashSet<RevitView> viewContainer = _allViews[document];
		foreach (View3D view3D in addedViews)
		{
			// Views deleted before they could be wrapped are skipped silently.
			if (view3D.IsValidObject)
			{
				RevitView revitView = _viewFactory.CreateView(document, view3D);
				viewContainer.Add(revitView);
				_eventQueue.Invoke(this.ViewAdded, this, new ViewAddedEventArgs
				{
					View = revitView
				});
			}
		}
	}
}
