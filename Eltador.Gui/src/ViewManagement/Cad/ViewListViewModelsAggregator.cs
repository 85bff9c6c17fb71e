/*
 * Builds a read-only list of CAD views, grouped by document and filtered by an optional name
 * query, for display. Each rebuild empties the groups and regroups the provider's views by
 * document. It sorts views by name with the active language's alphanumeric comparer and drops
 * documents that have no matching view, then raises PropertyChanged for AggregateHierarchy.
 * Rebuilds run once at construction through the CAD dispatcher, again on AllViews changes,
 * document renames and ApplySearchQuery. A changed view only refreshes its existing item. Event
 * subscriptions are weak and are removed on disposal.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using Eltador.Comparers;
using Eltador.EltadorSettings.Localization;
using Eltador.Execution;
using Eltador.Gui.Grouping;
using Eltador.ViewManagement;

namespace Eltador.Gui.ViewManagement.Cad;

public class ViewListViewModelsAggregator : Disposable, IViewListViewModelsAggregator, INotifyPropertyChanged
{
    private readonly AlphaNumericalComparer _alphaNumericalComparer;
    private readonly IViewListProvider _viewListProvider;

    /// <summary>
    /// One group per document that has at least one matching view, rebuilt wholesale by
    /// UpdateAggregation and only touched under _lockObject.
    /// </summary>
    private readonly Dictionary<ICadDocument, GroupViewGroupItem> _viewsByDocument =
        new();

    private readonly object _lockObject = new();
    private readonly ICadDocuments _cadDocuments;
    private readonly ICadViews _cadViews;
    /// <summary>
    /// Last applied query, reused by event-driven rebuilds so the filter survives a rename or a
    /// view-list change.
    /// </summary>
    private string? _query;
    public event PropertyChangedEventHandler? PropertyChanged;

    public IReadOnlyCollection<GroupViewGroupItem> AggregateHierarchy
    {
        get
        {
            lock (_lockObject)
            {
                // Returns a fresh list sorted by group header, which is the document name, so
                // callers can enumerate it after the lock is released even if a rebuild clears the
                // dictionary meanwhile.
                return new List<GroupViewGroupItem>(_viewsByDocument.Values.OrderBy(groupItem => groupItem.Header,
                    _alphaNumericalComparer)).AsReadOnly();
            }
        }
    }

    public ViewListViewModelsAggregator(IViewListProvider viewListProvider, IDispatcher cadDispatcher, ILanguagesProvider languagesProvider, ICadDocuments cadDocuments,  ICadViews cadViews)
    {
        _viewListProvider = viewListProvider;
        _cadDocuments = cadDocuments;
        _cadViews = cadViews;
        _alphaNumericalComparer = new AlphaNumericalComparer(languagesProvider.ActiveLanguage);
        PropertyChangedEventManager.AddHandler(_viewListProvider, ViewListProvider_OnAllViewChanged, nameof(IViewListProvider.AllViews));
        WeakEventManager<ICadDocuments, DocumentRenamedEventArgs>.AddHandler(_cadDocuments, nameof(ICadDocuments.DocumentRenamed), CadDocuments_OnDocumentRenamed);
        WeakEventManager<ICadViews, ViewChangedEventArgs>.AddHandler(_cadViews, nameof(ICadViews.ViewChanged), CadViews_OnViewChanged);
        
        // Initial build with no query, so every view is listed.
        cadDispatcher.Invoke(() => UpdateAggregation());
    }

    private void CadViews_OnViewChanged(object? sender, ViewChangedEventArgs e)
    {
        GroupViewSingleItem? viewModel = null;
        lock (_lockObject)
        {
            if (_viewsByDocument.TryGetValue(e.View.Document, out var groupItem))
            {
                // Finds the item wrapping this exact view; if the document has no group, for
                // example because the filter hid all its views, nothing is refreshed.
                viewModel = groupItem.Items.SingleOrDefault(x => (x.Value as ViewListItemViewModel)?.View == e.View);
            }
        }
        // OnChanged is called outside the lock, so its handlers never run while the dictionary is
        // held.
        if (viewModel != null)
        {
            ((ViewListItemViewModel)viewModel.Value).OnChanged();
        }
    }

    private void CadDocuments_OnDocumentRenamed(object? sender, DocumentRenamedEventArgs e)
    {
        UpdateAggregation(_query);
    }

    private void ViewListProvider_OnAllViewChanged(object? sender, EventArgs e)
    {
        UpdateAggregation(_query);
    }
    
    public void ApplySearchQuery(string? query)
    {
        _query = query;
        UpdateAggregation(query);
    }

    /// <summary>
    /// A null or empty query means no filtering.
    /// </summary>
    private void UpdateAggregation(string? query = null)
    {
        lock (_lockObject)
        {
            _viewsByDocument.Clear();
            foreach (var viewsByDocumentQuerry in _viewListProvider.AllViews.GroupBy(s => s.Document))
            {
                var sortedViewsForDocument = viewsByDocumentQuerry.OrderBy(x => x.Name, _alphaNumericalComparer);
                IList<GroupViewSingleItem> viewItems;
                if (string.IsNullOrEmpty(query))
                {
                    viewItems = sortedViewsForDocument.Select(GenerateViewItem).ToList();
                }
                else
                {
                    // Case-insensitive substring match in the invariant culture; query "sec" keeps
                    // "Section A" and "Cross-SECTION" but drops "Plan".
                    viewItems = sortedViewsForDocument
                        .Where(view => view.Name.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) > -1)
                        .Select(GenerateViewItem).ToList();
                }

                // A document whose views all fail the filter gets no group, so it vanishes from
                // the hierarchy.
                if (viewItems.Count >= 1)
                {
                    var document = viewsByDocumentQuerry.Key;
                    var newDocumentGroup = new GroupViewGroupItem(document.Name)
                    {
                        Value = document,
                        Items = viewItems
                    };
                    _viewsByDocument.Add(document, newDocumentGroup);
                }
            }
        }
        
        // Raised outside the lock after every rebuild, even if the result is unchanged.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AggregateHierarchy)));
    }

    private GroupViewSingleItem GenerateViewItem(ICadView view)
    {
        var viewModel = new ViewListItemViewModel(view);
        return new GroupViewSingleItem
        {
            Value = viewModel,
        };
    }
    
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Handlers are detached only on explicit disposal, not during finalization.
            PropertyChangedEventManager.RemoveHandler(_viewListProvider, ViewListProvider_OnAllViewChanged, nameof(IViewListProvider.AllViews));
            WeakEventManager<ICadDocuments, DocumentRenamedEventArgs>.RemoveHandler(_cadDocuments, nameof(ICadDocuments.DocumentRenamed), CadDocuments_OnDocumentRenamed);
            WeakEventManager<ICadViews, ViewChangedEventArgs>.RemoveHandler(_cadViews, nameof(ICadViews.ViewChanged), CadViews_OnViewChanged);
        }
    }
}
