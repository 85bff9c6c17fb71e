/*
 * Keeps, for each open document, the set of RevitView wrappers in step with Revit. A set is
 * created when a document opens and dropped when it closes. It is reconciled on every
 * DocumentChanged event and after each successful worksharing sync or reload. Reconciling removes
 * wrappers whose views became invalid, refreshes names and raises ViewChanged on a rename, and
 * wraps newly added 3D views. ViewRemoving is raised directly; ViewAdded, ViewRemoved and
 * ViewChanged go through the synchronized event queue. If the view being rendered is removed, live
 * updates are blocked until the rendering state moves to another view.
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
using Eltador.Localization;
using Eltador.Revit.Plugin.DependencyInjection;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Threading;
using DocumentOpenedEventArgs = Eltador.Cad.Documents.DocumentOpenedEventArgs;
using DocumentClosedEventArgs = Eltador.Cad.Documents.DocumentClosedEventArgs;

namespace Eltador.Revit.Plugin.Views;

public class RevitViews : ICadViews
{
    /// <summary>
    /// Holds an entry only between OnDocumentOpening and OnDocumentClosing. The indexer lookups
    /// below throw KeyNotFoundException for a document without an entry.
    /// </summary>
    private readonly Dictionary<ICadDocument, HashSet<RevitView>> _allViews = new();
    private readonly RevitDocuments _documents;
    private readonly ICadDispatcher _dispatcher;
    private readonly IRevitViewFactory _viewFactory;
    private readonly CurrentRenderingStateProvider _renderingStateProvider;
    private readonly ISynchronizedEventQueue _eventQueue;
    private readonly ILogger _logger;
    private readonly ViewEditor _viewEditor;
    /// <summary>
    /// The wrapper that was being rendered when it was removed. While it is non-null, live viewport
    /// updates stay blocked.
    /// </summary>
    private RevitView _lastRemovedExportedView;

    public event EventHandler<ViewAddedEventArgs> ViewAdded;
    public event EventHandler<ViewRemovedEventArgs> ViewRemoving;
    public event EventHandler<ViewRemovedEventArgs> ViewRemoved;
    public event EventHandler<ViewChangedEventArgs> ViewChanged;
    public event EventHandler<OpenViewPanelRequestedEventArgs> OpenViewPanelRequested;

    public RevitViews(RevitDocuments documents,
                      UIApplication uiApplication,
                      ICadDispatcher dispatcher,
                      ViewEditor viewEditor,
                      IRevitViewFactory viewFactory,
                      CurrentRenderingStateProvider renderingStateProvider, 
                      ISynchronizedEventQueue eventQueue, 
                      ILogger logger)
    {
        _documents = documents;
        _dispatcher = dispatcher;
        _viewEditor = viewEditor;
        _viewFactory = viewFactory;
        _renderingStateProvider = renderingStateProvider;
        _eventQueue = eventQueue;
        _logger = logger;
        _renderingStateProvider.CurrentStateChanged += OnCurrentRenderingStateChanged;
        
        _documents.DocumentOpening += OnDocumentOpening;
        _documents.DocumentClosing += OnDocumentClosing;
        // Handlers for sync and reload act only on RevitAPIEventStatus.Succeeded and reconcile
        // against the full list of 3D views.
        uiApplication.Application.DocumentSynchronizedWithCentral += (_, args) => OnDocumentWorksharingSync(args.Document, args.Status);
        uiApplication.Application.SubscribeDocumentReloadedLatest((_, args) => OnDocumentWorksharingSync(args.Document, args.Status));
        uiApplication.Application.DocumentChanged += (_, args) => OnDocumentChanged(args);
    }

    public async Task RequestOpenViewPanelAsync(OpenViewPanelRequestedEventArgs eventArgs)
    {
        await OpenViewPanelRequested.InvokeAsync(this, eventArgs);
    }

    public Task<ICadView[]> GetAllViewsAsync(ICadDocument document)
    {
        return _dispatcher.InvokeAsync(() =>
        {
            ((RevitDocument)document).VerifyAccess();
            // Returns a copy of the set, so callers cannot alter the tracked wrappers.
            return _allViews[document].ToArray<ICadView>();
        }, DispatchSource.External);
    }

    public Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState)
    {
        // Always true, for any document or projection state.
        return Task.FromResult(true);
    }

    public Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
    {
        // Checks only characters via NamingUtils. Name clashes with existing views are not checked
        // here.
        if (!NamingUtils.IsValidName(name))
        {
            return Task.FromResult(new ViewNameValidationResult
            {
                IsNameValid = false,
                ErrorMessage = Localization.Revit.InvalidName_InvalidCharactersError_Body
            });
        }
        return Task.FromResult(new ViewNameValidationResult
        {
            IsNameValid = true
        });
    }

    public async Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName)
    {
        await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
        {
            // The new view is based on the view being rendered now, which must be a valid
            // RevitView. The target document comes from the snapshot.
            var view = (RevitView)_renderingStateProvider.CurrentState.RenderedView;
            view.VerifyAccess();

            var document = (RevitDocument)viewportSnapshot.Document;
            _viewEditor.CreateView(document.Document, view.View3D, viewName, viewportSnapshot.Camera, viewportSnapshot.SunPosition);
        }, DispatchSource.External);
    }

    public RevitView Get(View3D view3D)
    {
        var document = _documents.Get(view3D.Document);
        // Invalid wrappers are skipped before reading View3D.Id. If more than one valid wrapper
        // has the same id, SingleOrDefault throws.
        return _allViews[document].SingleOrDefault(v => v.IsValid() && v.View3D.Id == view3D.Id);
    }

    private void OnCurrentRenderingStateChanged(object _, RenderingState e)
    {
        // Example: view A is rendered and deleted, so the field holds A and updates are blocked.
        // When the state switches to view B, the field is cleared and updates resume. A state
        // change that still reports A keeps them blocked.
        if (_lastRemovedExportedView != null && _lastRemovedExportedView != e.RenderedView)
        {
            _lastRemovedExportedView = null;
            // Unblocks through the event queue. LiveViewport can be null, in which case only the
            // field is cleared.
            e.LiveViewport?.SetAreLiveUpdatesBlockedByCad(_eventQueue, false);
        }
    }

    private void OnDocumentOpening(object _, DocumentOpenedEventArgs e)
    {
        var revitDocument = (RevitDocument)e.Document;
        var threeDViews = revitDocument.Document.GetAll3DViews()
            .Select(v => _viewFactory.CreateView(revitDocument, v))
            .ToList();
        // Dictionary.Add throws if the same document is opened again without being closed.
        _allViews.Add(revitDocument, new HashSet<RevitView>(threeDViews));
    }

    private void OnDocumentClosing(object _, DocumentClosedEventArgs e)
    {
        ICadDocument document = e.Document;
        _allViews.Remove(document);
    }

    private void UpdateViews(RevitView[] views)
    {
        foreach (RevitView view in views)
        {
            string oldName = view.Name;
            view.RefreshProperties();
            // Only a name change raises ViewChanged. Other property changes pass silently.
            if (view.Name != oldName)
            {
                var eventArgs = new ViewChangedEventArgs
                {
                    OldName = oldName,
                    View = view
                };
                _eventQueue.Invoke(ViewChanged, this, eventArgs);
            }
        }
    }

    private void OnDocumentChanged(DocumentChangedEventArgs args)
    {
        Document document = args.GetDocument();
        var documentWrapper = _documents.Get(document);
        // Changes in documents unknown to RevitDocuments are ignored.
        if (documentWrapper == null)
        {
            return;
        }

        var views = _allViews[documentWrapper];
        // Any tracked wrapper whose view is no longer valid counts as removed, whether or not its
        // id is among the event's deleted elements.
        RevitView[] removedViews = EvaluateRemovedViews(views);
        RevitView[] modifiedViews = EvaluateModifiedViews(args, views);
        View3D[] addedViews = EvaluateAddedView3Ds(args, document);

        // With nothing to report, no events are raised and the live viewport is left alone.
        if (!removedViews.Any() && !modifiedViews.Any() && !addedViews.Any())
        {
            return;
        }

        // Compared against the single rendered view, so at most one removed wrapper matches.
        RevitView exportOfViewRemoved = removedViews.FirstOrDefault(IsExported);
        if (exportOfViewRemoved != null)
        {
            _lastRemovedExportedView = exportOfViewRemoved;
            var liveViewport = _renderingStateProvider.CurrentState.LiveViewport;
            // The viewport is captured now, but blocking is published to the queue and runs
            // asynchronously.
            _eventQueue.Publish(async () => await liveViewport.SetAreLiveUpdatesBlockedByCadAsync(true));
        }

        // Removal runs first, so UpdateViews and AddViews never see wrappers of deleted views.
        RemoveViews(views, removedViews);
        UpdateViews(modifiedViews);
        AddViews(documentWrapper, addedViews);
    }

    private bool IsExported(RevitView revitView)
    {
        return _renderingStateProvider.CurrentState.RenderedView == revitView;
    }

    private RevitView[] EvaluateRemovedViews(HashSet<RevitView> cadViews)
    {
        return cadViews.Where(v => !v.IsValid()).ToArray();
    }

    private static RevitView[] EvaluateModifiedViews(DocumentChangedEventArgs e, HashSet<RevitView> cadViews)
    {
        ICollection<ElementId> modifiedIds = e.GetModifiedElementIds(new ElementClassFilter(typeof(View3D)));
        // IsValid is checked first, because View3D is null for a view that can no longer be found.
        return cadViews.Where(view => view.IsValid() && modifiedIds.Contains(view.View3D.Id)).ToArray();
    }

    private static View3D[] EvaluateAddedView3Ds(DocumentChangedEventArgs e, Document document)
    {
        // Only views accepted by IsValidEltadorView are tracked; others are skipped silently.
        return e.GetAddedElementIds(new ElementClassFilter(typeof(View3D)))
            .Select(document.GetElement)
            .OfType<View3D>()
            .Where(ViewUtils.IsValidEltadorView)
            .ToArray();
    }

    /// <summary>
    /// Each view leaves the container before the events. ViewRemoving runs synchronously, and
    /// ViewRemoved is queued with the same args instance.
    /// </summary>
    private void RemoveViews(HashSet<RevitView> viewContainer, RevitView[] removedViews)
    {
        foreach (RevitView removedView in removedViews)
        {
            viewContainer.Remove(removedView);
            var removeEvent = new ViewRemovedEventArgs { View = removedView };
            ViewRemoving?.Invoke(this, removeEvent);
            _eventQueue.Invoke(ViewRemoved, this, removeEvent);
        }
    }

    private void AddViews(ICadDocument document, View3D[] addedViews)
    {
        HashSet<RevitView> viewsByDocument = _allViews[document];
        foreach (View3D addedView in addedViews)
        {
            // An added element may be invalid by now, and such elements are skipped.
            if (!addedView.IsValidObject)
            {
                continue;
            }
            RevitView viewWrapper = _viewFactory.CreateView(document, addedView);
            viewsByDocument.Add(viewWrapper);

            var viewEvent = new ViewAddedEventArgs { View = viewWrapper };
            _eventQueue.Invoke(ViewAdded, this, viewEvent);
        }
    }

    private async void OnDocumentWorksharingSync(Document document, RevitAPIEventStatus status)
    {
        if (status != RevitAPIEventStatus.Succeeded)
        {
            return;
        }
        
        var documentWrapper = _documents.Get(document);
        if (documentWrapper == null || !_allViews.TryGetValue(documentWrapper, out var oldViews))
        {
            return;
        }
        View3D[] threeDViews = document.GetAll3DViews();
        // Example: tracked ids {1, 2, 3} and current 3D views {2, 3, 4}. View 1 is removed, plus
        // any wrapper that is invalid. IsValid short-circuits before View3D.Id is read.
        RevitView[] removedViews = oldViews.Where(v => !v.IsValid() || threeDViews.All(threeD => threeD.Id != v.View3D.Id)).ToArray();
        RemoveViews(oldViews, removedViews);
        // All remaining wrappers are refreshed, because a sync can rename any view without a
        // per-element change list.
        UpdateViews(oldViews.ToArray());
        // Computed after removal, so every wrapper left in oldViews is valid and View3D.Id can be
        // read. In the example above, view 4 is added.
        View3D[] addedViews = threeDViews.Where(threeD => oldViews.All(v => threeD.Id != v.View3D.Id)).ToArray();
        AddViews(documentWrapper, addedViews);
    }
}
