// Stand-in for the Revit API (Autodesk.Revit.DB.Events), the host program's own library: the document event
// arguments, only the members the Eltador Revit plug-in calls.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Events
{
    public enum RevitAPIEventStatus
    {
        Cancelled = -1,
        Succeeded = 0,
        Failed = 1
    }

    public enum UndoOperation
    {
        TransactionCommitted,
        TransactionUndone,
        TransactionRedone,
        TransactionRolledBack,
        TransactionGroupRolledBack
    }

    public class RevitAPIEventArgs : EventArgs
    {
        public RevitAPIEventStatus Status { get; set; } = RevitAPIEventStatus.Succeeded;
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        public DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public enum DocumentType
    {
        Project,
        Family,
        Template
    }

    public class DocumentCreatingEventArgs : RevitAPIEventArgs
    {
        public DocumentCreatingEventArgs(DocumentType documentType, string template) { DocumentType = documentType; Template = template; }
        public DocumentType DocumentType { get; }
        public string Template { get; }
    }

    public class DocumentCreatedEventArgs : RevitAPIEventArgs
    {
        public DocumentCreatedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentOpeningEventArgs : RevitAPIEventArgs
    {
        public DocumentOpeningEventArgs(DocumentType documentType, string pathName) { DocumentType = documentType; PathName = pathName; }
        public DocumentType DocumentType { get; }
        public string PathName { get; }
    }

    public class DocumentSavingAsEventArgs : RevitAPIEventArgs
    {
        public DocumentSavingAsEventArgs(Document document, string pathName) { Document = document; PathName = pathName; }
        public Document Document { get; }
        public string PathName { get; }
    }

    public class DocumentSynchronizingWithCentralEventArgs : RevitAPIEventArgs
    {
        public DocumentSynchronizingWithCentralEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        public DocumentClosingEventArgs(Document document) { Document = document; DocumentId = document.GetHashCode(); }
        public Document Document { get; }
        public int DocumentId { get; }
    }

    public class DocumentSavedAsEventArgs : RevitAPIEventArgs
    {
        public DocumentSavedAsEventArgs(Document document, string originalPath) { Document = document; OriginalPath = originalPath; }
        public Document Document { get; }
        public string OriginalPath { get; }
    }

    public class DocumentSynchronizedWithCentralEventArgs : RevitAPIEventArgs
    {
        public DocumentSynchronizedWithCentralEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosedEventArgs : RevitAPIEventArgs
    {
        public DocumentClosedEventArgs(int documentId) { DocumentId = documentId; }
        public int DocumentId { get; }
    }

    public class DocumentReloadingLatestEventArgs : RevitAPIEventArgs
    {
        public DocumentReloadingLatestEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentReloadedLatestEventArgs : RevitAPIEventArgs
    {
        public DocumentReloadedLatestEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document _document;
        private readonly ICollection<ElementId> _added, _modified, _deleted;

        public DocumentChangedEventArgs(Document document, string transactionName, UndoOperation operation,
            ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
        {
            _document = document; Operation = operation; _added = added; _modified = modified; _deleted = deleted;
            // This list always holds exactly one name, unlike Revit, which lists every transaction
            // an undo or redo covered.
            TransactionNames = new List<string> { transactionName };
        }

        public UndoOperation Operation { get; }
        public IList<string> TransactionNames { get; }
        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added;
        public ICollection<ElementId> GetAddedElementIds(ElementFilter filter) => Filter(_added, filter);
        public ICollection<ElementId> GetModifiedElementIds() => _modified;
        public ICollection<ElementId> GetModifiedElementIds(ElementFilter filter) => Filter(_modified, filter);
        public ICollection<ElementId> GetDeletedElementIds() => _deleted;

        /// <summary>The ids whose elements (still in the document) pass the filter.</summary>
        private ICollection<ElementId> Filter(ICollection<ElementId> ids, ElementFilter filter) =>
            ids.Where(id => _document.GetElement(id) is { } e && filter.PassesFilter(e)).ToList();
        public IList<string> GetTransactionNames() => TransactionNames;
    }
}
