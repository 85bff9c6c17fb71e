using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Eltador.Revit.Plugin.ExtensionMethods;
using Eltador.Revit.Plugin.Revit;

namespace Eltador.Revit.Plugin.SceneManagement
{
    /// <summary>
    /// Tracks the 3D view to render and raises PropertyChanged whenever the chosen view changes.
    /// </summary>
    public class RevitBestViewSuggestion : ObservableObject
    {
        private readonly UIApplication _app;
        private Document _document;
        private View3D _view;

        public RevitBestViewSuggestion(UIApplication app)
        {
            _app = app;
            app.ViewActivated += OnViewActivated;
            app.Application.DocumentChanged += OnDocumentChanged;
            app.Application.DocumentClosed += OnDocumentClosed;
            app.Application.DocumentSynchronizedWithCentral += OnDocumentSynchronizedWithCentral;
            View = FindBestView();
        }

        public View3D View
        {
            get => _view;
            set
            {
                // The document is remembered even after the view goes invalid, so FindBestView can
                // fall back to it.
                _document = value?.Document;
                // PropertyChanged is raised only when OverwriteIn reports the stored view was
                // replaced.
                if (ExtensionMethods.RevitElementExtensionMethods.OverwriteIn(value, ref _view))
                    RaisePropertyChanged();
            }
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            if (e.Status != RevitAPIEventStatus.Succeeded)
                return; // Do not process this event at all, if closing the document failed
            
            // Closing another document leaves the current choice in place; a new view is searched
            // for only if the current one became invalid.
            if (_view != null && !_view.IsValidObject)
                View = FindBestView();
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Deleted views become invalid objects, so any document change is checked against the
            // current view.
            if (_view == null || !_view.IsValidObject)
                View = FindBestView();
        }

        private void OnDocumentSynchronizedWithCentral(object sender,
            DocumentSynchronizedWithCentralEventArgs e)
        {
            if (_view == null || !_view.IsValidObject)
                View = FindBestView();
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs viewActivatedEventArgs)
        {
            if (viewActivatedEventArgs.Status != RevitAPIEventStatus.Succeeded)
                return;
            
            var document = viewActivatedEventArgs.Document;
            var activeView = viewActivatedEventArgs.CurrentActiveView;

            if (document == null || activeView == null || !document.IsValidObject || !activeView.IsValidObject)
                return;

            // If current active view is a valid Eltador view, remember it as best view
            if (ViewUtils.IsValidEltadorView(activeView))
            {
                // An activated Eltador-compatible view always wins over the fallback search.
                View = (View3D) activeView;
                return;
            }

            View = FindBestView();
        }

        private View3D FindBestView()
        {
            // Null when no document is open in the UI, which skips steps 1 and 2.
            Document activeDoc = _app.ActiveUIDocument?.Document;

            // 1) If the best view is known, i.e. if a valid view is selected in the Project Browser,
            // and this view is in the active document, use this document. This is needed to follow
            // the Revit UI even in Autodesk Construction Cloud (fka BIM360) documents without ViewAccess,
            // where Revit can only show a dummy view in the project browser...
            if (_view != null && _view.IsValidObject && _view.Document.Equals(activeDoc))
                return _view;

            // 2) If current active document is valid, find first view in active document
            if (activeDoc != null && !activeDoc.IsFamilyDocument)
            {
                var view1 = FindBestViewInDocument(activeDoc);
                if (view1 != null)
                    return view1;
            }

            // 3) Check if bestView is still valid
            if (_view != null && _view.IsValidObject)
                return _view;

            // 4) Try last document
            if (_document != null && _document.IsValidObject)
            {
                var view3 = FindBestViewInDocument(_document);
                if (view3 != null)
                    return view3;
            }

            // 5) Return first view from any non-family document
            foreach (Document doc in _app.Application.Documents)
            {
                if (doc.IsFamilyDocument || doc.IsLinked)
                    continue;

                var view5 = FindBestViewInDocument(doc);
                if (view5 != null)
                    return view5;
            }

            // 6) Return first view from any document (including family documents)
            foreach (Document doc in _app.Application.Documents)
            {
                // Only family documents pass here, because non-family documents were already tried
                // in step 5.
                if (!doc.IsFamilyDocument || doc.IsLinked)
                    continue;

                var view6 = FindBestViewInDocument(doc);
                if (view6 != null)
                    return view6;
            }

            return null;
        }

        private View3D FindBestViewInDocument(Document document)
        {
            var allViews = document.GetAll3DViews();
            // A view named "{3D}" is preferred; otherwise the first 3D view is used, or null if
            // the document has none.
            return allViews.FirstOrDefault(x => x.Name.Equals("{3D}")) ?? allViews.FirstOrDefault();
        }
    }
}
