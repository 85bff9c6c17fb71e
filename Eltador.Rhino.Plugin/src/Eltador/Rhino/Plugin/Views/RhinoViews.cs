/*
 * Connects Rhino named views to the shared CAD view layer. Every read or write of the Rhino
 * document runs on the dispatcher and checks VerifyAccess first, and names that are created or
 * listed are wrapped as views by the view factory.
 */
namespace Eltador.Rhino.Plugin.Views
{
  using System;
  using System.Linq;
  using System.Threading.Tasks;

  using Eltador.Cad.Documents;
  using Eltador.Cad.RenderingSync;
  using Eltador.Cad.Views;
  using Eltador.Rhino.Plugin.Documents;

  /// <summary>
  /// The named views of Rhino documents. A view made from the renderer side saves the active
  /// viewport's camera under the given name.
  /// </summary>
  public class RhinoViews : ICadViews
  {
    private readonly IRhinoViewFactory _viewFactory;
    private readonly ICadDispatcher _dispatcher;

    public RhinoViews(IRhinoViewFactory viewFactory, ICadDispatcher dispatcher)
    {
      _viewFactory = viewFactory;
      _dispatcher = dispatcher;
    }

    public event EventHandler<OpenViewPanelRequestedEventArgs> OpenViewPanelRequested;
    public event EventHandler<ViewAddedEventArgs> ViewAdded;
    public event EventHandler<ViewRemovedEventArgs> ViewRemoved;
    public event EventHandler<ViewChangedEventArgs> ViewChanged;

    /// <summary>
    /// Creation is allowed whenever the document is open; the projection state is not consulted.
    /// </summary>
    public Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState)
      => Task.FromResult(!document.IsClosed);

    /// <summary>
    /// The named view is added on the dispatcher, and that call is awaited before the view is built
    /// and ViewAdded is raised, so handlers only see a name already stored in the document; the
    /// cast throws if the snapshot's document is not a RhinoDocument.
    /// </summary>
    public async Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName)
    {
      var document = (RhinoDocument)viewportSnapshot.Document;
      await _dispatcher.InvokeAsync(() =>
      {
        document.VerifyAccess();
        document.Document.NamedViews.Add(viewName, document.Document.Views.ActiveView.ActiveViewport);
      });
      var view = _viewFactory.CreateView(document, viewName);
      await ViewAdded.InvokeAsync(this, new ViewAddedEventArgs { View = view });
    }

    public Task<ICadView[]> GetAllViewsAsync(ICadDocument document) => _dispatcher.InvokeAsync(() =>
    {
      var rhinoDocument = (RhinoDocument)document;
      rhinoDocument.VerifyAccess();
      return rhinoDocument.Document.NamedViews.Select(v => (ICadView)_viewFactory.CreateView(rhinoDocument, v.Name)).ToArray();
    });

    /// <summary>
    /// Only null, empty or whitespace names fail; duplicates are not checked.
    /// </summary>
    public Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
      => Task.FromResult(new ViewNameValidationResult { IsNameValid = !string.IsNullOrWhiteSpace(name) });
  }
}
