/*
 * Keeps, for each open document, a list of SollavexView objects that mirrors the document's views,
 * and raises added, removed and changed events for hosts. Opening a document fills its list from
 * the view API and closing drops it. View-list notifications are acted on only when the active
 * document is a Sollavex document in the expected refresh state. The diff helpers compare view
 * Ids, apply additions, removals and renames to the stored list, and return event args rather than
 * raising them; RaiseEventsAsync raises a given sequence in order. Listing, creation and name
 * validation run on the CAD dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using ViewEntry = Eltador.Sollavex.Plugin.Models.ViewEntry;
using Eltador.Sollavex.Plugin.Camera;
using Eltador.Sollavex.Plugin.Dispatching;

namespace Eltador.Sollavex.Plugin;

public partial class SollavexViews : ISollavexViews
{
    /// <summary>
    /// Used only in the too-long error message; the length check itself is left to the name
    /// validation API.
    /// </summary>
    private const int MaxViewNameLength = 64;
    /// <summary>
    /// Lookups use the indexer, so a document never passed through OnDocumentOpening makes the
    /// helpers and GetAllViewsAsync throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<ICadDocument, List<ISollavexView>> _views = new();
    private readonly ISollavexDocuments _documents;
    private readonly IWrappedViewApi _viewApi;
    private readonly ISollavexViewFactory _viewFactory;
    private readonly ISollavexCameraParser _cameraParser;
    private readonly ICadDispatcher _cadDispatcher;
    private readonly IWrappedNameValidationApi _nameValidationApi;
    private readonly ILogger _logger;

    public bool SupportsApiViewEditing => true;

    public event EventHandler<ViewAddedEventArgs>? ViewAdded;
    public event EventHandler<ViewRemovedEventArgs>? ViewRemoved;
    public event EventHandler<ViewChangedEventArgs>? ViewChanged;
    public event EventHandler<OpenViewPanelRequestedEventArgs>? OpenViewPanelRequested;
    
    public SollavexViews(ISollavexDocuments documents,
                            IWrappedViewApi viewApi,
                            ISollavexViewFactory viewFactory,
                            ISollavexCameraParser cameraParser,
                            ICadDispatcher cadDispatcher,
                            IWrappedNameValidationApi nameValidationApi,
                            ILogger logger)
    {
        _documents = documents;
        _viewApi = viewApi;
        _viewFactory = viewFactory;
        _cameraParser = cameraParser;
        _cadDispatcher = cadDispatcher;
        _nameValidationApi = nameValidationApi;
        _logger = logger;

        // Document and view-list notifications are wired in the constructor, so tracking starts as
        // soon as the instance exists.
        documents.DocumentOpening += (_, args) => OnDocumentOpening(args.Document);
        documents.DocumentClosing += (_, args) => OnDocumentClosing(args.Document);

        _viewApi.ViewListChanged += (_, args) => { OnViewListChanged(args.Views); };
    }

    private void OnDocumentOpening(ICadDocument document)
    {
        // We need to fill the dictionary properly as some subsequent callbacks (Renderer initialization) may request the found views.
        var views = _viewApi.GetAllViews();
        // Filled immediately because later callbacks, such as renderer initialization, may ask for
        // the views; ToList fixes the list, and reopening the same document replaces its entry.
        _views[document] = views.Select(v => _viewFactory.CreateView(document, v)).ToList();
    }

    private void OnDocumentClosing(ICadDocument document)
    {
        // After this the document's views can no longer be looked up.
        _views.Remove(document);
    }

    private void OnViewListChanged(ViewEntry[] newViews)
    {
        // We tie to the SollavexDocuments active document
        if (_documents.ActiveDocument is not ISollavexDocument vwDoc)
        {
            return;
        }

        var (isRefreshed, isRefreshedDocument) = vwDoc.GetRefreshedState();
        // Synchronization runs only when isRefreshed is false and isRefreshedDocument is true;
        // every other combination is skipped.
        if (isRefreshed || !isRefreshedDocument)
        {
            return;
        }

        SynchronizeViews(vwDoc, newViews);
    }

    #region Refreshing and Synchronizing

    private async Task RaiseEventsAsync(IEnumerable<EventArgs> events)
    {
        // Each event is awaited before the next one is raised, so handlers see them in list order;
        // args of any other type are skipped silently.
        foreach (var e in events)
        {
            switch (e)
            {
                case ViewAddedEventArgs added:
                    await ViewAdded.InvokeAndCatchAsync(this, added, _logger);
                    break;
                case ViewChangedEventArgs changed:
                    await ViewChanged.InvokeAndCatchAsync(this, changed, _logger);
                    break;
                case ViewRemovedEventArgs removed:
                    await ViewRemoved.InvokeAndCatchAsync(this, removed, _logger);
                    break;
            }
        }
    }

    /// <summary>
    /// Example: new [1,2,3] and old [2,3,4] give added [1], removed [4] and changed candidates
    /// [2,3]; Except is set-based, so duplicate Ids collapse.
    /// </summary>
    private static (int[] addedIds, int[] removedIds, int[] changedCandidateIds) DiffIds(int[] newIds, int[] oldIds)
    {
        var addedViewIds = newIds.Except(oldIds).ToArray();
        var removedViewIds = oldIds.Except(newIds).ToArray();
        // Candidates are the Ids present in both lists, in newIds order; whether each one really
        // changed is decided in UpdateViews.
        var changedCandidateViewIds = newIds.Except(addedViewIds).ToArray();

        return (addedViewIds, removedViewIds, changedCandidateViewIds);
    }

    private List<EventArgs> UpdateViews(int[] changedCandidateViewIds, ViewEntry[] newViews, ICadDocument document)
    {
        var views = _views[document];
        var events = new List<EventArgs>();
        foreach(var viewId in changedCandidateViewIds)
        {
            // Single throws if the Id is missing or appears more than once, either in newViews or
            // in the stored list.
            var newView = newViews.Single(view => view.Id == viewId);
            var existingView = views.Single(v => v.ViewEntry.Id == viewId);

            var oldName = existingView.Name;
            // Only the name is compared, so an entry that differs in other fields but keeps its
            // name is neither replaced nor reported.
            if(oldName != newView.Name)
            {
                // oldName was captured before this swap, so the event carries the previous name
                // while the view already shows the new one.
                existingView.ViewEntry = newView;
                events.Add(new ViewChangedEventArgs()
                {
                    View = existingView,
                    OldName = oldName
                });
            }
        }

        return events;
    }

    private List<EventArgs> AddViews(int[] addedViewIds, ViewEntry[] newViews, ICadDocument document)
    {
        var views = _views[document];
        var events = new List<EventArgs>();
        foreach(var viewId in addedViewIds)
        {
            var newView = newViews.Single(view => view.Id == viewId);
            // The new view is appended to the stored list, so a later GetAllViewsAsync includes
            // it.
            var view = _viewFactory.CreateView(document, newView);
            views.Add(view);

            events.Add(new ViewAddedEventArgs()
            {
                View = view
            });
        }

        return events;
    }

    private List<EventArgs> RemoveViews(int[] removedViewIds, ICadDocument document)
    {
        var views = _views[document];
        var events = new List<EventArgs>();
        foreach(var viewId in removedViewIds)
        {
            // Single throws if the stored list has no view, or several views, with this Id.
            var view = views.Single(v => v.ViewEntry.Id == viewId);
            views.Remove(view);

            events.Add(new ViewRemovedEventArgs()
            {
                View = view
            });
        }

        return events;
    }

    #endregion

    #region ICadViews

    public Task<ICadView[]> GetAllViewsAsync(ICadDocument document)
    {
        // ToArray takes a snapshot, so later changes to the stored list do not affect the returned
        // array.
        return _cadDispatcher.InvokeAsync(document, () => _views[document].ToArray<ICadView>());
    }

    public Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState)
    {
        // Always true, whatever the projection state.
        return Task.FromResult(true);
    }

    public Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName)
    {
        return _cadDispatcher.InvokeAsync(viewportSnapshot.Document, () =>
        {
            // The camera is converted the same way SetProperties does it; the view name is passed
            // on without validation here.
            var distance = _viewApi.GetPerspectiveDistance();
            var viewData = _cameraParser.CreateViewData(viewportSnapshot.Camera, distance);
            _viewApi.CreateView(viewName, viewData);
        });
    }

    public Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
    {
        // Validation does not need a specific document, so it runs on whichever document the
        // dispatcher picks.
        return _cadDispatcher.InvokeOnAnyDocumentAsync(() =>
        {
            var validity = _nameValidationApi.ValidateName(name);

            switch(validity)
            {
                case NameValidationResult.Valid:
                // A duplicate name still counts as valid for the host.
                case NameValidationResult.Duplicate:
                    return new ViewNameValidationResult()
                    {
                        IsNameValid = true
                    };

                case NameValidationResult.NameTooLong:
                    return new ViewNameValidationResult()
                    {
                        IsNameValid = false,
                        ErrorMessage = string.Format(Localization.ViewManagement.InvalidName_NameToLongError_Body,
                                                     MaxViewNameLength)
                    };

                // Any other validation result throws inside the dispatched call.
                default: throw new ArgumentOutOfRangeException();
            }
        });
    }

    #endregion

    public async Task RaiseViewChangedEventAsync(ViewChangedEventArgs viewChangedEventArgs)
    {
        // Raises ViewChanged for callers outside the sync path, using InvokeAsync rather than the
        // logging InvokeAndCatchAsync used by RaiseEventsAsync.
        await ViewChanged.InvokeAsync(this, viewChangedEventArgs);
    }
}
