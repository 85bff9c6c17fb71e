using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace App
{
    public class ActiveViewTracker : IViewOverrides
    {
        private UIApplication _uiApplication;
        private Document _uiDocument;

        public ActiveViewTracker(ApplicationHost applicationHost)
        {
            applicationHost.RegisterApplicationStarted(OnApplicationStarted);
        }

        public View3D View
        {
            get
            {
                return _view;
            }
            set
            {
                // The document is stored even when the value is unchanged or null, so a later
                // fallback can search the last known document.
                _uiDocument = value?.Document;
                // The change notification is raised only when the field actually changes.
                if (!PropertyHelper.SetFieldValue(value, ref _view)) return;
                RaisePropertyChanged(EmbeddedStrings.GetString(7011));
            }
        }
        private View3D _view;

        /// <summary>
        /// Subscribes to the events that keep the tracked view up to date
        /// </summary>
        /// <param name="uiApplication">UIApplication for this session</param>
        private void OnApplicationStarted(UIApplication uiApplication)
        {
            _uiApplication = uiApplication;
            uiApplication.ViewActivated += OnViewActivated;
            uiApplication.ViewActivated += OnViewActivated;
            uiApplication.Application.DocumentChanged += OnDocumentChanged;
            uiApplication.Application.DocumentClosed += OnDocumentClosed;

            // Picks an initial view because no activation event has fired for the view already
            // open at startup.
            View = GetActiveView();
        }

        private void OnDocumentClosed(object sender, DocumentClosedEventArgs revitEvent)
        {
            // If the event did not complete we do not update our state (i.e. e.g. the user cancels).
            if(revitEvent.Status != RevitAPIEventStatus.Succeeded)
                return;

            // Nothing to replace when no view is tracked or the tracked view survived the close.
            if (_view == null || _view.IsValidObject)
                return;
            View = GetActiveView();
        }

        /// <summary>
        /// Called when a document changed in order to replace the tracked view if it is missing or no longer valid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="revitEvent"></param>
        private void OnDocumentChanged(object sender, DocumentChangedEventArgs revitEvent)
        {
            // Any change in any document is a chance to pick up a view when none was tracked
            // before.
            if (_view == null)
            {
                View = GetActiveView();
                return;
            }

            var invalidObject = !_view.IsValidObject;
            if (invalidObject)
            {
                View = GetActiveView();
                return;
            }
        }

        /// <summary>
        /// Called when view change was successful in order to track the newly activated 3D view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="revitEvent"></param>
        private void OnViewActivated(object sender, ViewActivatedEventArgs revitEvent)
        {
            if (revitEvent.Status != RevitAPIEventStatus.Succeeded)
                return;

            var currentDocument = revitEvent.Document;
            var currentView = revitEvent.CurrentActiveView;
            if (currentDocument == null || currentView == null ||
                !currentDocument.IsValidObject || !currentView.IsValidObject)
                return;

            // A printable 3D view becomes the tracked view directly; any other view keeps or
            // replaces the current one through the fallback search.
            if (ViewHelpers.IsPrintable3DView(currentView))
            {
                View = (View3D)currentView;
                return;
            }

            // Search for other eye to bird views

            View = GetActiveView();
        }

        /// <summary>
        /// Returns the view to follow, in order of preference: the tracked view if it belongs to
        /// the active document, then a printable 3D view of the active non-family document, then
        /// the tracked view if it is still valid, then one from the last view's document, then from
        /// any unlinked project document, then from any family document. Returns null when none
        /// exist.
        /// </summary>
        private View3D GetActiveView()
        {
            var uiDocument = _uiApplication.ActiveUIDocument;
            var currentDocument = uiDocument?.Document;
            // Keeps the current choice while it stays valid in the active document, so switching
            // to a non-3D view does not jump to another 3D view.
            if (_view != null && _view.IsValidObject && (_view.Document).Equals(currentDocument))
                return _view;

            View3D view;
            if (currentDocument != null)
            {
                if (!currentDocument.IsFamilyDocument)
                {
                    view = GetFirstEyeToBirdViewFromDocument(currentDocument);
                    if (view != null) return view;
                }
            }

            // If we still have a view, and it's valid, use it.
            if (_view != null && _view.IsValidObject)
            {
                return _view;
            }

            // If we have stored the last document of an e2b, try to fetch the view from there.
            if (_uiDocument != null && _uiDocument.IsValidObject)
            {
                view = GetFirstEyeToBirdViewFromDocument(_uiDocument);
                if (view != null) return view;
            }

            // Search for other eye to bird views in other unlinked documents.
            foreach (Document document in _uiApplication.Application.Documents)
            {
                // Project documents are searched before family documents, and linked documents are
                // never searched.
                if (!document.IsFamilyDocument && !document.IsLinked)
                {
                    var docView = GetFirstEyeToBirdViewFromDocument(document);
                    if (docView != null)
                        return docView;
                }
            }

            // Search for other eye to bird views in other family documents.
            foreach (Document document in _uiApplication.Application.Documents)
            {
                if(document.IsFamilyDocument && !document.IsLinked)
                {
                    var docView = GetFirstEyeToBirdViewFromDocument(document);
                    if (docView != null)
                        return docView;
                }
            }

            return null;
        }

        private View3D GetFirstEyeToBirdViewFromDocument(Document doc)
        {
            List<View3D> views3D = ViewHelpers.GetPrintable3DViews(doc).Cast<View3D>().ToList();
            // Prefers the view whose name matches the default name, otherwise takes the first
            // printable 3D view; returns null when the document has none.
            return views3D.FirstOrDefault(x => x.ViewName == EmbeddedStrings.GetString(32721)) ?? views3D.FirstOrDefault();
        }
    }
}
