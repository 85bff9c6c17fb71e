/*
 * Tracks which Revit 3D view should be offered for rendering and raises ViewChanged when that
 * choice changes. The constructor subscribes to view activation and to document opening, change,
 * close, worksharing-sync and reload events, and each handler recomputes the choice through
 * FindBestView. The one exception is activating a view that ViewUtils.IsValidEltadorView accepts,
 * which is taken directly. FindBestView falls back in a fixed order: the current view in the
 * active document, the active project document, the still-valid current view, the last remembered
 * document, then any non-linked project document and then any non-linked family document. The View
 * setter fires ViewChanged only when OverwriteIn reports a replaced or different view.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.Views;
using System;
using System.Linq;

namespace Eltador.Revit.Plugin.RenderingSync
{
    public class RevitBestViewSuggestion
    {
        private readonly UIApplication _app;
        private readonly RevitViews _revitViews;

        /// <summary>
        /// Document of the most recently assigned view. It is kept even after that view is deleted,
        /// so FindBestView can still search it, and it becomes null when View is set to null.
        /// </summary>
        private Document _document;
        private RevitView _revitView;

        public RevitBestViewSuggestion(UIApplication app, RevitViews revitViews, RevitDocuments documents)
        {
            _app = app;
            _revitViews = revitViews;

            app.ViewActivated += OnViewActivated;

            documents.DocumentOpening += OnDocumentOpening;
            app.Application.DocumentChanged += OnDocumentChanged;
            app.Application.DocumentClosed += OnDocumentClosed;
            // Synchronizing with central and reloading latest both go through the same
            // recomputation.
            app.Application.DocumentSynchronizedWithCentral
                        += (sender, args) => OnDocumentWorksharingSync();
            RevitMultiVersion.SubscribeDocumentReloadedLatest(app.Application,
                        (sender, args) => OnDocumentWorksharingSync());
        }

        public event EventHandler ViewChanged;

        public RevitView View
        {
            get => _revitView;
            set
            {
                // This is updated before the comparison, so it follows every assignment even when
                // ViewChanged is not raised.
                _document = value?.View3D?.Document;

                var oldView = _revitView?.View3D;
                var newView = value?.View3D;
                // OverwriteIn writes newView into the local copy and returns true when the old
                // view was invalid or differs. Because it is an extension method, a null newView
                // still works: clearing a set view returns true and raises ViewChanged once, while
                // null over null returns false.
                if (newView.OverwriteIn(ref oldView))
                {
                    // The wrapper is fetched again from _revitViews for the underlying View3D
                    // instead of storing value as given.
                    _revitView = newView != null ? _revitViews.Get(newView) : null;

                    ViewChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void OnDocumentOpening(object sender, Eltador.Cad.Documents.DocumentOpenedEventArgs e)
        {
            View = FindBestView();
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            View = FindBestView();
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // Closes that failed or were cancelled are ignored.
            if (e.Status != RevitAPIEventStatus.Succeeded) { return; }

            View = FindBestView();
        }

        private void OnDocumentWorksharingSync()
        {
            View = FindBestView();
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs viewActivatedEventArgs)
        {
            if (viewActivatedEventArgs.Status != RevitAPIEventStatus.Succeeded) { return; }

            var document = viewActivatedEventArgs.Document;
            View currentView = viewActivatedEventArgs.CurrentActiveView;
            // Events with a null or already-invalid document or view are skipped and leave the
            // current choice untouched.
            if (document == null || currentView == null || !document.IsValidObject || !currentView.IsValidObject)
            {
                return;
            }

            // Only a view that ViewUtils.IsValidEltadorView accepts is taken as is; for any other
            // active view the choice is left to FindBestView.
            if (ViewUtils.IsValidEltadorView(currentView))
            {
                View = _revitViews.Get((View3D)currentView);
            }
            else
            {
                View = FindBestView();
            }
        }

        private RevitView FindBestView()
        {
            var currentlySelectedRenderingView = View?.View3D;
            var activeDocument = _app.ActiveUIDocument?.Document;
            var isViewInLatestDocumentRevision = IsViewInDocument(currentlySelectedRenderingView, activeDocument);

            // Fast path: the current view stays as long as it is valid and belongs to the active
            // document.
            if (isViewInLatestDocumentRevision) { return View; }

            // With no active document the null-conditional gives null, and null == false is false,
            // so this step is skipped both then and for family documents.
            var isActiveDocumentValid = activeDocument?.IsFamilyDocument == false;
            if (isActiveDocumentValid && TryGetBestViewInDocument(activeDocument, out var activeDocumentBestView))
            {
                return activeDocumentBestView;
            }

            var isCurrentlySelectedRenderingViewValid = currentlySelectedRenderingView != null
                        && currentlySelectedRenderingView.IsValidObject;
            // When the active document gave nothing, a current view that is still valid is kept,
            // even though it lives in another document.
            if (isCurrentlySelectedRenderingViewValid) { return View; }

            // Falls back to the document of the last chosen view, which can still be searched even
            // if that view was deleted.
            var isLastDocumentValid = _document?.IsValidObject == true;
            if (isLastDocumentValid && TryGetBestViewInDocument(_document, out var lastDocumentBestView))
            {
                return lastDocumentBestView;
            }

            // Project documents are searched before family documents, and linked documents are
            // skipped in both passes.
            foreach (Document document in _app.Application.Documents)
            {
                var isDocumentValid = document?.IsFamilyDocument == false && document?.IsLinked == false;
                if (isDocumentValid && TryGetBestViewInDocument(document, out var bestView))
                {
                    return bestView;
                }
            }

            foreach (Document document in _app.Application.Documents)
            {
                var isDocumentValid = document?.IsFamilyDocument == true && document?.IsLinked == false;
                if (isDocumentValid && TryGetBestViewInDocument(document, out var bestView))
                {
                    return bestView;
                }
            }

            // With no candidate anywhere, View becomes null, which raises ViewChanged if a view
            // was set.
            return null;
        }

        private static bool IsViewInDocument(View3D view3D, Document document)
        {
            // The IsValidObject check comes before reading Document, so a deleted view returns
            // false instead of being touched.
            if (view3D == null || !view3D.IsValidObject) { return false; }
            return view3D.Document.Equals(document);
        }

        private bool TryGetBestViewInDocument(Document document, out RevitView revitView)
        {
            revitView = null;

            // An invalid document gives false with revitView left null.
            if (document.IsValidObject)
            {
                var views = ViewUtils.GetAll3DViews(document);
                // Prefers the view named {3D}, otherwise takes the first 3D view ViewUtils
                // returns; a document with no 3D views gives false.
                var view3D = views.FirstOrDefault(x => x.Name == "{3D}")
                                ?? views.FirstOrDefault();
                revitView = view3D != null ? _revitViews.Get(view3D) : null;
            }

            return (revitView != null);
        }
    }
}
