using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Common.Gui.Tests;
using Eltador.EltadorSettings;
using Eltador.EltadorSettings.Localization;
using Eltador.Gui.ViewManagement.Cad;
using Eltador.Renderer;
using Eltador.ViewManagement;
using System.ComponentModel;
using System.Windows.Threading;
using Unity;
using Xunit;

namespace Eltador.Common.Gui.Desktop.Tests;

/// <summary>
/// The view list: the host's views, as the core's view list provider collects them, grouped by document and sorted
/// by number-aware name; the list follows views the host adds (WPF weak events), a search (kept when the host's
/// views change) and a rename. Picking a view in the list exports it; an export that fails is logged.
/// </summary>
public class ViewManagementTests(GuiHost host)
{
    [Fact]
    public void TheViewListFollowsTheHostsViewsAndTheSearch()
    {
        var (_, aggregator, views, document) = ViewList("Level 10", "Level 2");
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

    [Fact]
    public void AViewWhoseExportFailsIsLoggedWhenPicked()
    {
        var (provider, aggregator, _, _) = ViewList("Level 1", "Level 2");
        var logger = new ListLogger();
        var unhandled = new List<Exception>();
        DispatcherUnhandledExceptionEventHandler onUnhandled = (_, e) =>
        {
            unhandled.Add(e.Exception);
            e.Handled = true;
        };

        host.Ui.UnhandledException += onUnhandled;
        try
        {
            host.Ui.Invoke(() =>
            {
                var list = new ViewListViewModel(provider, aggregator, new RefusingExports(), host.Container.Resolve<ISettingsDataProvider>(), logger);
                list.SelectedItem = list.ViewsInDocuments.Single().Items.Last();
            });
            host.Ui.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
        }
        finally
        {
            host.Ui.UnhandledException -= onUnhandled;
        }

        Assert.Empty(unhandled);
        Assert.Contains(logger.Lines, text => text.Contains("An export is already in progress."));
    }

    /// <summary>The view export manager while an earlier export still runs: it refuses the export.</summary>
    private sealed class RefusingExports : IViewExportManager
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public bool IsExportInProgress => true;
        public bool IsCameraUpdateInProgress => false;
        public Task ExportViewAsync(ICadView view) => Task.FromException(new InvalidOperationException("An export is already in progress."));
        public Task<SetCameraResult> ExportViewAsyncAndAwaitCameraTransitionAsync(ICadView view) => throw new NotSupportedException();
    }

    private sealed class ListLogger : ILogger
    {
        public List<string> Lines { get; } = [];
        public void Log(LogLevel level, string text) => Lines.Add(text);
        public IDisposable BeginScope(string textBegin, string textEnd) => null;
        public bool IsEnabled(LogLevel level) => true;
    }

    /// <summary>The view list of the host's one document, Tower, holding views of these names.</summary>
    private static (ProxyViewListProvider Provider, ViewListViewModelsAggregator Aggregator, HostViews Views, ICadDocument Document) ViewList(params string[] names)
    {
        var document = Fake.Of<ICadDocument>((m, a) => m.Name == "get_Name" ? "Tower" : null);
        var documents = Fake.Of<ICadDocuments>((m, a) => m.Name == nameof(ICadDocuments.GetAllDocuments) ? new[] { document } : null);
        var views = new HostViews(names.Select(name => View(document, name)).ToArray());
        var provider = new ProxyViewListProvider(views, documents, Fake.Of<ICadConfiguration>());
        var languages = Fake.Of<ILanguagesProvider>((m, a) => m.Name == "get_ActiveLanguage" ? System.Globalization.CultureInfo.InvariantCulture : null);
        return (provider, new ViewListViewModelsAggregator(provider, new Core.Tests.CallingThreadDispatcher(), languages, documents, views), views, document);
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
