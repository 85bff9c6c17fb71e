/*
 * Keeps one SketchupView for each page of the currently open SketchUp document. The list is
 * rebuilt from scratch whenever a document opens, and the temporary batch-rendering page is
 * skipped. Queries and view creation run on the CAD dispatcher and first check that the given
 * document is the current, accessible one. Get looks a page up directly, so it throws for pages
 * that have no view, including the ignored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Views;
using Eltador.Localization;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.Plugin.SceneManagement
{
    // The core's namespace Eltador.ViewManagement would hide the localization class.
    using ViewManagement = Eltador.Localization.ViewManagement;

    /// <summary>
    /// Class for managing all <see cref="ISketchupView"/>s of the Sketchup View.
    /// </summary>
    public partial class SketchupViews : ISketchupViews, IPagesObserver
    {
        private readonly ICadDispatcher _cadDispatcher;
        private readonly ISketchupDocuments _documents;
        private readonly SketchupViewFactory _viewFactory;
        private readonly NativeViewEditor _nativeViewEditor;
        private readonly ILogger _logger;
        /// <summary>
        /// The only document whose views are held. GetVerifiedModel rejects any other document.
        /// </summary>
        private SketchupDocument _currentDocument;
        /// <summary>
        /// Keyed by page. The map is cleared and refilled each time a document opens.
        /// </summary>
        private readonly Dictionary<IPage, SketchupView> _allViews = new Dictionary<IPage, SketchupView>();

        /// <summary>
        /// Creates a new instance of the <see cref="SketchupViews"/> class.
        /// </summary>
        /// <param name="cadDispatcher"></param>
        /// <param name="documents"></param>
        /// <param name="viewFactory"></param>
        /// <param name="nativeViewEditor"></param>
        /// <param name="logger"></param>
        public SketchupViews(ICadDispatcher cadDispatcher, ISketchupDocuments documents, 
            SketchupViewFactory viewFactory, NativeViewEditor nativeViewEditor, 
            ILogger logger)
        {
            _cadDispatcher = cadDispatcher;
            _documents = documents;
            _viewFactory = viewFactory;
            _nativeViewEditor = nativeViewEditor;
            _logger = logger;
            
            // Register to every new document that is opened to update the list of views accordingly.
            _documents.DocumentOpening += OnDocumentOpening;

            // SingleOrDefault throws if more than one document exists. This call covers a document
            // that was already open before this instance subscribed.
            var initialDocument = _documents.GetAllDocuments().SingleOrDefault();
            if (initialDocument != null)
            {
                OnDocumentOpening(this, new DocumentOpenedEventArgs {Document = initialDocument});
            }
        }

        /// <summary>
        /// Always true, so callers may edit views through the API.
        /// </summary>
        public bool SupportsApiViewEditing { get; } = true;

        private void OnDocumentOpening(object sender, DocumentOpenedEventArgs e)
        {
            _currentDocument = (SketchupDocument) e.Document;

            IModel model = _currentDocument.Model;
            // Register to the page events of the document
            model.Pages.AddObserver(this);

            // The previous document's views are only dropped here, not disposed.
            _allViews.Clear();

            // Set all not ignored views
            foreach (IPage page in model.Pages.ToArray().Where(page => IsIgnored(page) == false))
            {
                // Pages are copied with ToArray before filtering, and each remaining page gets a
                // view resolved by the factory.
                _allViews[page] = _viewFactory.CreateView(_currentDocument, page);
            }
        }

        /// <inheritdoc />
        public async Task<ICadView[]> GetAllViewsAsync(ICadDocument document)
        {
            ICadView[] viewsOfDocument = await _cadDispatcher.InvokeAsync(() =>
            {
                VerifyAccess(document);
                // All views of the current document are returned once the given document passes
                // the check.
                return _allViews.Values.ToArray();
            });

            return viewsOfDocument;
        }

#pragma warning disable 1998
        /// <inheritdoc />
        public Task<bool> CanCreateViewAsync(ICadDocument document, ProjectionState projectionState) => Task.FromResult(true);

        /// <inheritdoc />
        public async Task CreateViewAsync(ViewportSnapshot viewportSnapshot, string viewName) =>
            await _cadDispatcher.InvokeAsync(() =>
            {
                var model = GetVerifiedModel(viewportSnapshot.Document);
                // The native page is created here, but _allViews is not updated in this method.
                _nativeViewEditor.CreateNativeView(model, viewName, viewportSnapshot.Camera, viewportSnapshot.SunPosition);
            });

        /// <inheritdoc />
        public Task<ViewNameValidationResult> ValidateViewNameAsync(string name)
        {
            ViewNameValidationResult viewNameValidationResult;
            // Names are limited in length, the limit seems to be unknown. Therefore we chose an arbitrarily large number.
            if(name.Length > 30000)
            {
                viewNameValidationResult = new ViewNameValidationResult() { IsNameValid = false,
                    ErrorMessage = string.Format(ViewManagement.InvalidName_NameToLongError_Body, 30000) };
            }
            else
            {
                viewNameValidationResult = new ViewNameValidationResult() { IsNameValid = true };
            }

            return Task.FromResult(viewNameValidationResult);
        }

        /// <inheritdoc />
        public event EventHandler<ViewAddedEventArgs> ViewAdded;

        /// <inheritdoc />
        public event EventHandler<ViewRemovedEventArgs> ViewRemoved;

        /// <inheritdoc />
        public event EventHandler<ViewChangedEventArgs> ViewChanged;
        /// <inheritdoc />
        public event EventHandler<OpenViewPanelRequestedEventArgs> OpenViewPanelRequested;

        /// <inheritdoc />
        public ISketchupView Get(IPage page) => _allViews[page];

        #region Private methods

        private void VerifyAccess(ICadDocument document)
        {
            GetVerifiedModel(document);
        }

        private IModel GetVerifiedModel(ICadDocument document)
        {
            // A document of another type fails this cast with InvalidCastException before any
            // access check runs.
            SketchupDocument sketchupDocument = (SketchupDocument)document;
            sketchupDocument.VerifyAccess();
            if (document != _currentDocument)
            {
                // An accessible document that is not the one last opened is still refused.
                throw new DocumentInaccessibleException(document);
            }

            return sketchupDocument.Model;
        }

        /// <summary>
        /// Same name as the temporary page created in SketchupView.GetSectionPlaneAsync.
        /// </summary>
        private bool IsIgnored(IPage page) => page.Name == "__Eltador_BatchRendering_Page";

        #endregion


    }
}
