/*
 * Keeps the list of ArchicadView objects for the currently open document and reports changes to
 * them. On document opening, the list is rebuilt from the host's navigator items. On each
 * projection-modified notification, the items are reloaded and compared with the list by navigator
 * GUID to find added, removed and renamed views. Events are raised through the synchronized event
 * queue only after all three comparisons have updated the list. Public calls run on the dispatcher
 * and reject any document other than the current one.
 */
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.DependencyInjection;
using Eltador.Archicad.Plugin.Documents;
using Eltador.Archicad.Plugin.Views.ViewManagement;
using Eltador.Async;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Threading;

namespace Eltador.Archicad.Plugin.Views;

public class ArchicadViews : ICadViews
{
    private readonly ICadDispatcher _dispatcher;
    /// <summary>
    /// Replaced wholesale on document opening and edited in place by the change detection.
    /// </summary>
    private List<ArchicadView> _allViews = new();

    private readonly IArchicadViewItemManager _viewItemManager;
    private ArchicadDocument? _currentDocument;
    private readonly ArchicadViewFactory _factory;
    private readonly NativeViewEditor _nativeViewEditor;

    private readonly ISynchronizedEventQueue _eventQueue;

    public ArchicadViews(
        ICadDispatcher dispatcher,
        IArchicadDocuments documents,
        ArchicadViewFactory factory,
        IArchicadViewItemManager viewItemManager,
        NativeViewEditor nativeViewEditor,
        ArchicadViewObserver viewObserver,
        ISynchronizedEventQueue eventQueue)
    {
        _dispatcher = dispatcher;
        _factory = factory;
        _viewItemManager = viewItemManager;
        _nativeViewEditor = nativeViewEditor;
        _eventQueue = eventQueue;

        viewObserver.ViewEvent += ViewObserver_OnViewEvent;
        documents.DocumentOpening += OnDocumentOpening;

        // SingleOrDefault throws if more than one document is open. With none open, the list stays
        // empty until DocumentOpening fires.
        var currentlyOpenDoc = documents.GetAllDocuments().SingleOrDefault();
        if (currentlyOpenDoc != null)
        {
            OnDocumentOpening(this, new DocumentOpenedEventArgs() { Document = currentlyOpenDoc });
        }
    }

    public event EventHandler<ViewAddedEventArgs>? ViewAdded;

    public event EventHandler<ViewRemovedEventArgs>? ViewRemoved;

    public event EventHandler<ViewChangedEventArgs>? ViewChanged;

    public event EventHandler<OpenViewPanelRequestedEventArgs>? OpenViewPanelRequested;

    private void OnDocumentOpening(object? sender, DocumentOpenedEventArgs e)
    {
        var openedDocument = (ArchicadDocument)e.Document;
        _currentDocument = openedDocument;
        _allViews = LoadViewDescriptions(openedDocument).Select(x => _factory.CreateView(x)).ToList();
    }

    public async Task<ICadView[]> GetAllViewsAsync(ICadDocument document)
    => await _dispatcher.InvokeAsync(() =>
    {
        VerifyAccess(document);
        return _allViews.ToArray();
    }, DispatchSource.Internal);

    /// <summary>
    /// Always true, whatever the document or projection state.
    /// </summary>
    public Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState)
    {
        return Task.FromResult(true);
    }

    public async Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName)
    => await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
    {
        VerifyAccess(viewportSnapshot.Document);
        _nativeViewEditor.CreateNativeView(viewName, viewportSnapshot.Camera, viewportSnapshot.SunPosition);
    }, DispatchSource.Internal);

    /// <summary>
    /// Example: a 256-character name is valid. A 257-character name returns IsNameValid false, with
    /// the localized message formatted with 256.
    /// </summary>
    public Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
    {
        // The limit of 256 is based on Archicad.
        // It will show a warning when trying to input more than 256 and will not accept it at all or will crash.
        if (name.Length <= 256)
        {
            return Task.FromResult(new ViewNameValidationResult
            {
                IsNameValid = true
            });
        }
        return Task.FromResult(new ViewNameValidationResult
        {
            IsNameValid = false,
            ErrorMessage = string.Format(Eltador.Localization.ViewManagement.InvalidName_NameToLongError_Body, 256)
        });
    }

    private void ViewObserver_OnViewEvent(object? sender, ArchicadViewObserver.ViewEventArgs e)
    {
        // Only projection-modified notifications trigger a rescan; other view events are ignored.
        if (e.ViewEvent.NotifId == API_NotifyViewEventID.API_ProjectionModifiedID)
        {
            CheckViewChanges();
        }
    }

    /// <summary>
    /// A host failure reported as InvalidOperationException yields an empty list. CheckViewChanges
    /// then treats every existing view as removed.
    /// </summary>
    private List<ArchicadViewDescription> LoadViewDescriptions(ArchicadDocument document)
    {
        IEnumerable<API_NavigatorItem> items;
        try
        {
            items = _viewItemManager.GetAllNavigatorItems();
        }
        catch (InvalidOperationException)
        {
            return new List<ArchicadViewDescription>();
        }

        var descriptions = new List<ArchicadViewDescription>();
        foreach (var item in items)
        {
            var viewDesc = new ArchicadViewDescription()
            {
                Document = document,
                NavigatorItemGuid = item.guid,
                Name = item.Name
            };
            descriptions.Add(viewDesc);
        }

        return descriptions;
    }

    private void CheckViewChanges()
    {
        // ToDictionary throws ArgumentException if two items share a GUID. Both maps are
        // snapshots, so the edits AddViews and RemoveViews make to _allViews don't alter the
        // comparison.
        var currentViewDescriptions = LoadViewDescriptions(_currentDocument!).ToDictionary(x => x.NavigatorItemGuid);
        var oldViews = _allViews.ToDictionary(x => x.Description.NavigatorItemGuid);

        // ToList in each helper forces the list edits to happen here, before any event is queued.
        var viewsAdded = AddViews(currentViewDescriptions, oldViews);
        var viewsRemoved = RemoveViews(currentViewDescriptions, oldViews);
        var viewsChanged = ChangeViews(currentViewDescriptions, oldViews);

        foreach (var viewAdded in viewsAdded)
            _eventQueue.Invoke(ViewAdded, this, viewAdded);

        foreach (var viewRemoved in viewsRemoved)
            _eventQueue.Invoke(ViewRemoved, this, viewRemoved);

        foreach (var viewChanged in viewsChanged)
            _eventQueue.Invoke(ViewChanged, this, viewChanged);
    }

    /// <summary>
    /// Each GUID not seen before gets a view from the factory, which is appended to _allViews.
    /// </summary>
    private IEnumerable<ViewAddedEventArgs> AddViews(Dictionary<Guid, ArchicadViewDescription> currentViewDescriptions, Dictionary<Guid, ArchicadView> oldViews)
    => currentViewDescriptions.Values
        .Where(x => !oldViews.ContainsKey(x.NavigatorItemGuid))
        .Select(x => _factory.CreateView(x))
        .Select(view =>
        {
            _allViews.Add(view);
            return new ViewAddedEventArgs { View = view };
        })
        .ToList();

    /// <summary>
    /// Removed views are marked deleted, so later calls on references still held elsewhere throw
    /// from VerifyAccess.
    /// </summary>
    private IEnumerable<ViewRemovedEventArgs> RemoveViews(Dictionary<Guid, ArchicadViewDescription> currentViewDescriptions, Dictionary<Guid, ArchicadView> oldViews)
    => oldViews.Values
        .Where(x => !currentViewDescriptions.ContainsKey(x.Description.NavigatorItemGuid))
        .Select(view =>
        {
            view.MarkDeleted();
            _allViews.Remove(view);
            return new ViewRemovedEventArgs { View = view };
        })
        .ToList();

    /// <summary>
    /// A view with the same GUID but a different name is renamed in place, and the event carries
    /// the previous name.
    /// </summary>
    private IEnumerable<ViewChangedEventArgs> ChangeViews(Dictionary<Guid, ArchicadViewDescription> currentViewDescriptions, Dictionary<Guid, ArchicadView> oldViews)
    => oldViews.Values
        .Where(x => currentViewDescriptions.TryGetValue(x.Description.NavigatorItemGuid, out var currentDescription) && x.Name != currentDescription.Name)
        .Select(view =>
        {
            var oldName = view.Description.Name;
            view.Description.Name = currentViewDescriptions[view.Description.NavigatorItemGuid].Name;
            return new ViewChangedEventArgs { View = view, OldName = oldName };
        })
        .ToList();

    /// <summary>
    /// Throws DocumentInaccessibleException when the document is not the most recently opened one,
    /// for example after another document replaced it.
    /// </summary>
    private void VerifyAccess(ICadDocument document)
    {
        document.VerifyAccess();

        if (document != _currentDocument)
        {
            throw new DocumentInaccessibleException(document);
        }
    }
}
