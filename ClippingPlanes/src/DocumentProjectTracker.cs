/*
 * Keeps a current project name and file path in step with Rhino's active document. The constructor
 * seeds both values from the active document and then subscribes to four document events. Closing
 * or creating a document clears them, and an open that is not a merge takes the name from the
 * opened file. A finished save re-reads the active document later through the dispatcher.
 */
using System.ComponentModel;
using System.IO;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Render;

using System.Windows.Threading;
using Microsoft.Practices.Unity;

namespace ClippingPlanes
{
    public class DocumentProjectTracker : IProjectContext, IDocumentTracker, INotifyPropertyChanged
    {
        private readonly Dispatcher dispatcher;

        public DocumentProjectTracker(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;

            // Seeding comes before subscribing, so both values reflect whatever document is active
            // at construction, or are null if none is.
            UpdateFromDocument(RhinoDoc.ActiveDoc);

            RhinoDoc.CloseDocument += OnCloseDocument;
            RhinoDoc.EndOpenDocument += OnEndOpenDocument;
            RhinoDoc.NewDocument += OnNewDocument;
            RhinoDoc.EndSaveDocument += OnEndSaveDocument;
        }

        private string currentProjectName;
        public string CurrentProjectName { 
            get 
            { 
                return currentProjectName; 
            } 
            
            // Private, so only the constructor and the event handlers change these values; the
            // result of SetProperty is discarded.
            private set 
            {
                var result = SetProperty(ref currentProjectName, value, Strings.Get(2116));
            }
        }

        private string currentProjectFilename;
        public string CurrentProjectFilename
        {
            get
            {
                return currentProjectFilename;
            }

            private set
            {
                var result = SetProperty(ref currentProjectFilename, value, Strings.Get(2153));
            }
        }

        #region Event Handler
        private void UpdateFromDocument(RhinoDoc document)
        {
            // Close and new pass null here, which sets both properties to null rather than to
            // empty strings.
            if (document == null)
            {
                CurrentProjectName = null;
                CurrentProjectFilename = null;
                return;
            }

            CurrentProjectName = document.Name;
            CurrentProjectFilename = document.Path;
        }

        private void OnCloseDocument(object sender, DocumentEventArgs e)
        {
            UpdateFromDocument(null);
        }

        private void OnEndOpenDocument(object sender, DocumentOpenEventArgs e)
        {
            // Merging a file into the open document keeps the current project; only a plain open
            // replaces it, e.g. opening Models/House.3dm gives the name House and the full path as
            // filename.
            if (e.Merge == false)
            {
                CurrentProjectName = Path.GetFileNameWithoutExtension(e.FileName);
                CurrentProjectFilename = e.FileName;
            }
        }

        private void OnNewDocument(object sender, DocumentEventArgs e)
        {
            UpdateFromDocument(null);
        }

        private void OnEndSaveDocument(object sender, DocumentSaveEventArgs e)
        {            
            // Deferred through InvokeAsync, so the refresh runs after this handler returns and
            // reads Name and Path from whatever document is active then; the event args are not
            // used.
            dispatcher.InvokeAsync(UpdateFromActiveDocument);
        }

        private void UpdateFromActiveDocument()
        {
            UpdateFromDocument(RhinoDoc.ActiveDoc);
        }
        #endregion Event Handler
    }
}
