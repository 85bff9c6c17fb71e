using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Common.Gui.Tests;
using Eltador.EltadorSettings.Localization;
using Eltador.Gui.ViewManagement.Cad;
using Eltador.ViewManagement;
using Xunit;

namespace Eltador.Common.Gui.Desktop.Tests;

/// <summary>
/// The view list: the host's views, as the core's view list provider collects them, grouped by document and sorted
/// by number-aware name; the list follows views the host adds (WPF weak events), a search (kept when the host's
/// views change) and a rename.
/// </summary>
public class ViewManagementTests
{
    [Fact]
    public void TheViewListFollowsTheHostsViewsAndTheSearch()
    {
        var document = Fake.Of<ICadDocument>((m, a) => m.Name == "get_Name" ? "Tower" : null);
        var documents = Fake.Of<ICadDocuments>((m, a) => m.Name == nameof(ICadDocuments.GetAllDocuments) ? new[] { document } : null);
        var views = new HostViews(View(document, "Level 10"), View(document, "Level 2"));
        var provider = new ProxyViewListProvider(views, documents, Fake.Of<ICadConfiguration>());
        var languages = Fake.Of<ILanguagesProvider>((m, a) => m.Name == "get_ActiveLanguage" ? System.Globalization.CultureInfo.InvariantCulture : null);
        var aggregator = new ViewListViewModelsAggregator(provider, new Core.Tests.CallingThreadDispatcher(), languages, documents, views);
        string[] Names() => aggregator.AggregateHierarchy.SelectMany(g => g.Items).Select(i => ((ViewListItemViewModel)i.Value).Name).ToArray();

        Assert.Equal("Tower", Assert.Single(aggregator.AggregateHierarchy).Header);
        Assert.Equal(["Level 2", "Level 10"], Names());

        var added = View(document, "Level 3");
        views.Add(added);
        Assert.Equal(["Level 2", "Level 3", "Level 10"], Names());

        aggregator.ApplySearchQuery("level 1");
        Assert.Equal(["Level 10"], Names());

        var item = (ViewListItemViewModel)aggregator.AggregateHierarchy.Single().Items.Single().Value;
        var changed = 0;
        item.PropertyChanged += (_, _) => changed++;
        views.Change(item.View);
        Assert.Equal(1, changed);

        // A view the host adds while a search is applied is listed only if it matches the search.
        views.Add(View(document, "Level 11"));
        Assert.Equal(["Level 10", "Level 11"], Names());
    }

    private static ICadView View(ICadDocument document, string name) =>
        Fake.Of<ICadView>((m, a) => m.Name switch { "get_Document" => document, "get_Name" => name, _ => null });

    /// <summary>
    /// The host's views of one document, raising the view events as the host does.
    /// </summary>
    private sealed class HostViews(params ICadView[] views) : ICadViews
    {
        public event EventHandler<OpenViewPanelRequestedEventArgs> OpenViewPanelRequested;
        public event EventHandler<ViewAddedEventArgs> ViewAdded;
        public event EventHandler<ViewRemovedEventArgs> ViewRemoved;
        public event EventHandler<ViewChangedEventArgs> ViewChanged;

        public void Add(ICadView view) => ViewAdded?.Invoke(this, new ViewAddedEventArgs { View = view });
        public void Change(ICadView view) => ViewChanged?.Invoke(this, new ViewChangedEventArgs { View = view, OldName = view.Name });

        public Task<ICadView[]> GetAllViewsAsync(ICadDocument document) => Task.FromResult(views);
        public Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState) => Task.FromResult(false);
        public Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName) => Task.CompletedTask;
        public Task<ViewNameValidationResult> ValidateViewNameAsync(string name) => throw new NotSupportedException();
    }
}
