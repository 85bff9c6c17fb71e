// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices), the host program's own library: the open
// documents and the document events, only the members the Eltador Revit plug-in calls.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private readonly List<Document> _documents = new List<Document>();

        public string VersionNumber { get; set; } = "2025";
        public string VersionName { get; set; } = "Autodesk Revit 2025";
        public string VersionBuild { get; set; } = "25.0.0.0";
        public IReadOnlyList<Document> Documents => _documents;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentReloadingLatestEventArgs> DocumentReloadingLatest;
        public event EventHandler<DocumentReloadedLatestEventArgs> DocumentReloadedLatest;

        /// <summary>Opens a document the host example built: it joins the open documents and DocumentOpened is raised.</summary>
        public Document OpenDocument(Document document)
        {
            _documents.Add(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
            return document;
        }

        public Document OpenDocumentFile(string fileName) =>
            OpenDocument(new Document(this, System.IO.Path.GetFileNameWithoutExtension(fileName)) { PathName = fileName });

        public Document NewFamilyDocument(string templateFileName) =>
            new Document(this, System.IO.Path.GetFileNameWithoutExtension(templateFileName), isFamilyDocument: true) { PathName = templateFileName };

        internal void CloseDocument(Document document)
        {
            if (_documents.Remove(document))
                DocumentClosed?.Invoke(this, new DocumentClosedEventArgs(document.GetHashCode()));
        }

        internal void RaiseDocumentChanged(Document document, string transactionName, UndoOperation operation)
        {
            var args = new DocumentChangedEventArgs(document, transactionName, operation,
                document.Added.ToList(), document.Modified.ToList(), document.Deleted.ToList());
            document.Added.Clear(); document.Modified.Clear(); document.Deleted.Clear();
            DocumentChanged?.Invoke(this, args);
        }
    }

    public class ControlledApplication
    {
        public ControlledApplication(Application application) { Application = application; }

        internal Application Application { get; }
        public string VersionNumber => Application.VersionNumber;
        public string VersionName => Application.VersionName;
        public string VersionBuild => Application.VersionBuild;

        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => Application.DocumentOpened += value; remove => Application.DocumentOpened -= value; }
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed { add => Application.DocumentClosed += value; remove => Application.DocumentClosed -= value; }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => Application.DocumentChanged += value; remove => Application.DocumentChanged -= value; }
        public event EventHandler<DocumentReloadingLatestEventArgs> DocumentReloadingLatest { add => Application.DocumentReloadingLatest += value; remove => Application.DocumentReloadingLatest -= value; }
        public event EventHandler<DocumentReloadedLatestEventArgs> DocumentReloadedLatest { add => Application.DocumentReloadedLatest += value; remove => Application.DocumentReloadedLatest -= value; }
    }
}
