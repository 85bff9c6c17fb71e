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
            TransactionNames = new List<string> { transactionName };
        }

        public UndoOperation Operation { get; }
        public IList<string> TransactionNames { get; }
        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added;
        public ICollection<ElementId> GetModifiedElementIds() => _modified;
        public ICollection<ElementId> GetDeletedElementIds() => _deleted;
        public IList<string> GetTransactionNames() => TransactionNames;
    }
}
