using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Revit.Plugin.Revit;
using DocumentOpenedEventArgs = Eltador.Cad.Documents.DocumentOpenedEventArgs;
using DocumentClosedEventArgs = Eltador.Cad.Documents.DocumentClosedEventArgs;

namespace Eltador.Revit.Plugin
{
    public partial class RevitViews : ICadViews
    {
        /// <summary>
        /// One set of view wrappers per open document. The entry is added in OnDocumentOpening and
        /// dropped in OnDocumentClosed. Indexer lookups throw KeyNotFoundException for a document
        /// that has no entry.
        /// </summary>
        private readonly Dictionary<ICadDocument, HashSet<RevitView>> _allViews = new Dictionary<ICadDocument, HashSet<RevitView>>();
        private readonly RevitDocuments _documents;
        private readonly IRevitApiDispatcher _apiDispatcher;
        private readonly ILogger _logger;
        private readonly RevitViewFactory _viewFactory;
        private readonly CurrentRenderingStateProvider _renderingStateProvider;
        private readonly ViewEditor _viewEditor;
        
        /// <summary>
        /// Compared with each new rendering state and cleared once a different view is rendered.
        /// </summary>
        private RevitView _lastRemovedExportedView;
        
        public bool SupportsApiViewEditing => true;

        public event System.EventHandler<ViewAddedEventArgs> ViewAdded;
        public event System.EventHandler<ViewRemovedEventArgs> ViewRemoved;
        public event System.EventHandler<ViewChangedEventArgs> ViewChanged;
        
        public event System.EventHandler<AsyncEventArgs> OpenViewPanelRequested;
        
        public RevitViews(
            RevitDocuments documents,
            UIApplication uiApplication,
            IRevitApiDispatcher apiDispatcher,
            ViewEditor viewEditor,
            ILogger logger,
            RevitViewFactory viewFactory,
            CurrentRenderingStateProvider renderingStateProvider)
        {
            _documents = documents;
            _apiDispatcher = apiDispatcher;
            _viewEditor = viewEditor;
            _logger = logger;
            _viewFactory = viewFactory;
            _renderingStateProvider = renderingStateProvider;

            _renderingStateProvider.CurrentStateChanged += OnCurrentRenderingStateChanged;

            _documents.DocumentOpening += OnDocumentOpening;
            _documents.DocumentClosed += OnDocumentClosed;
            // The lambdas pass only the event args on, and they are never unsubscribed.
            uiApplication.Application.DocumentSynchronizedWithCentral += (sender, args) => OnDocumentSynchronizedWithCentral(args);
            uiApplication.Application.DocumentChanged += (sender, args) => OnDocumentChanged(args);
        }

        public async Task RequestOpenViewPanelAsync()
        {
            await OpenViewPanelRequested.InvokeAsync(this, new AsyncEventArgs());
        }

        public Task<ICadView[]> GetAllViewsAsync(ICadDocument document)
        {
            // Copies the document's set to an array on the dispatcher, so callers get a snapshot
            // rather than the live set.
            return _apiDispatcher.InvokeAsync(() => _allViews[document].ToArray<ICadView>(), DispatchSource.External);
        }

        public Task<bool> CanCreateViewAsync(
            ICadDocument document,
            ProjectionState projectionState)
        {
            // Returns true for any document and projection state.
            return Task.FromResult(true);
        }
        
        public Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
        {
            // The localized error text is attached only when NamingUtils rejects the name.
            return Task.FromResult(
                NamingUtils.IsValidName(name)
                    ? new ViewNameValidationResult { IsNameValid = true }
                    : new ViewNameValidationResult
                    {
                        IsNameValid = false,
                        ErrorMessage = Localization.Revit.InvalidName_InvalidCharactersError_Body
                    });
        }

        /// <summary>
        /// The currently rendered view must be a RevitView. It serves as the base for the new view,
        /// and VerifyAccess throws if it has been deleted. The camera and sun come from the
        /// snapshot.
        /// </summary>
        public async Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName)
        {
            await _apiDispatcher.InvokeAsync(() =>
            {
                var currentRenderedView = (RevitView) _renderingStateProvider.CurrentState.RenderedView;
                currentRenderedView.VerifyAccess();

                var cadDocument = (RevitDocument) viewportSnapshot.Document;
                
                _viewEditor.CreateView(
                    cadDocument.Document,
                    currentRenderedView.View3D,
                    viewName,
                    viewportSnapshot.Camera,
                    viewportSnapshot.SunPosition);
            }, DispatchSource.External);
        }
        
        /// <summary>
        /// Maps the Revit document to its CAD document, then matches the wrapper by element id. It
        /// returns null when no wrapper matches, and SingleOrDefault throws if two wrappers share
        /// the id.
        /// </summary>
        public RevitView Get(View3D view3D)
        {
            var document = _documents.Get(view3D.Document);
            return _allViews[document].SingleOrDefault(v => v.View3D.Id == view3D.Id);
        }

        /// <summary>
        /// Wraps every 3D view that ViewUtils reports for the opening document. Dictionary.Add
        /// throws if the document already has an entry.
        /// </summary>
        private void OnDocumentOpening(object sender, DocumentOpenedEventArgs e)
        {
            var revitDocument = (RevitDocument) e.Document;
            var views = ViewUtils.GetAll3DViews(revitDocument.Document)
                .Select(v => _viewFactory.CreateView(revitDocument, v))
                .ToList();
            _allViews.Add(revitDocument, new HashSet<RevitView>(views));
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            var cadDocument = e.Document;
            _allViews.Remove(cadDocument);
        }
        
        /// <summary>
        /// Acts only when a removed exported view was recorded and a different view is now
        /// rendered. Clearing the field first makes this run once per recorded removal.
        /// </summary>
        private void OnCurrentRenderingStateChanged(object sender, RenderingState e)
        {
            if (_lastRemovedExportedView != null && _lastRemovedExportedView != e.RenderedView)
            {
                _lastRemovedExportedView = null;
                // If the old view is deleted and the new one is from a different CAD the old one permanently remains disabled.
                // In this case, to make sure the new exported view is enabled we enable the viewport here.
                e.LiveViewport?.SetAreLiveUpdatesBlockedByCad(false);
            }
        }

        /// <summary>
        /// Skips documents that are no longer valid. Removals run before renames so
        /// RefreshProperties only reads views that still exist. Additions are worked out last,
        /// against the wrappers that remain. Example: if the wrappers hold ids 10 and 11 and the
        /// document now has 11 and 12, then 10 is removed, 11 is checked for a rename, and 12 is
        /// added.
        /// </summary>
        private async Task UpdateViewsAsync(Document document)
        {
            if (!document.IsValidObject)
            {
                return;
            }

            var cadDocument = _documents.Get(document);
            var cadViews = _allViews[cadDocument];
            
            var threeDViews = ViewUtils.GetAll3DViews(document);
            
            // A wrapper counts as removed if its element is invalid or its id no longer appears
            // among the document's 3D views.
            var removedViews = cadViews.Where(v => !v.IsValid() || threeDViews.All(threeD => threeD.Id != v.View3D.Id)).ToArray();

            await RemoveViewsAsync(cadViews, removedViews);
            await UpdateViewsAsync(cadViews.ToArray());
                
            // A view is new when no remaining wrapper has its id.
            var addedViews = threeDViews.Where(threeD => cadViews.All(v => threeD.Id != v.View3D.Id)).ToArray();
            await AddViewsAsync(cadDocument, addedViews);
        }
        
        /// <summary>
        /// Events are awaited one at a time, in the order of the array. ViewChanged fires only when
        /// the refreshed name differs from the old one.
        /// </summary>
        private async Task UpdateViewsAsync(RevitView[] views)
        {
            foreach (var c in views)
            {
                var oldName = c.Name;
                c.RefreshProperties();
                
                if (c.Name != oldName)
                {
                    var eventArgs = new ViewChangedEventArgs
                    {
                        OldName = oldName,
                        View = c
                    };
                    
                    await RaiseViewChangedAsync(eventArgs);
                }
            }
        }

        /// <summary>
        /// Uses reference equality with the view in the current rendering state.
        /// </summary>
        private bool IsExported(RevitView revitView)
        {
            return _renderingStateProvider.CurrentState.RenderedView == revitView;
        }

        /// <summary>
        /// Unlike UpdateViewsAsync, this only checks validity and does not compare against the
        /// document's current 3D views.
        /// </summary>
        private RevitView[] EvaluateRemovedViews(HashSet<RevitView> cadViews)
        {
            return cadViews
                .Where(v => !v.IsValid())
                .ToArray();
        }

        /// <summary>
        /// Keeps valid wrappers whose element id is among the View3D elements the change event
        /// reports as modified.
        /// </summary>
        private static RevitView[] EvaluateModifiedViews(DocumentChangedEventArgs e, HashSet<RevitView> cadViews)
        {
            var modifiedIds = e.GetModifiedElementIds(new ElementClassFilter(typeof(View3D)));
            return cadViews
                .Where(view => view.View3D.IsValidObject && modifiedIds.Contains(view.View3D.Id))
                .ToArray();
        }

        /// <summary>
        /// Resolves the added View3D ids to elements and keeps those that
        /// ViewUtils.IsValidEltadorView accepts.
        /// </summary>
        private static View3D[] EvaluateAddedView3Ds(DocumentChangedEventArgs e, Document document)
        {
            return e.GetAddedElementIds(new ElementClassFilter(typeof(View3D)))
                .Select(document.GetElement)
                .OfType<View3D>()
                .Where(ViewUtils.IsValidEltadorView)
                .ToArray();
        }

        /// <summary>
        /// Each wrapper leaves the set before its ViewRemoved event is raised, so handlers already
        /// see the set without it.
        /// </summary>
        private async Task RemoveViewsAsync(HashSet<RevitView> viewContainer, RevitView[] removedViews)
        {
            foreach (var c in removedViews)
            {
                viewContainer.Remove(c);
                await ViewRemoved.InvokeAndCatchAsync(
                    this,
                    new ViewRemovedEventArgs
                    {
                        View = c,
                    }, _logger);
            }
        }

        /// <summary>
        /// Views that became invalid before processing are skipped. Each wrapper joins the set
        /// before ViewAdded is raised for it.
        /// </summary>
        private async Task AddViewsAsync(ICadDocument document, View3D[] addedViews)
        {
            var views = _allViews[document];
            foreach (var view3d in addedViews)
            {
                if (!view3d.IsValidObject)
                {
                    continue;
                }
                
                var newView = _viewFactory.CreateView(document, view3d);

                views.Add(newView);
                await ViewAdded.InvokeAndCatchAsync(
                    this,
                    new ViewAddedEventArgs
                    {
                        View = newView
                    }, _logger);
            }
        }

        /// <summary>
        /// Public, so other code can raise ViewChanged with its own arguments through the same
        /// logger-backed invocation.
        /// </summary>
        public async Task RaiseViewChangedAsync(ViewChangedEventArgs eventArgs)
        {
            await ViewChanged.InvokeAndCatchAsync(this, eventArgs, _logger);
        }
    }
}
