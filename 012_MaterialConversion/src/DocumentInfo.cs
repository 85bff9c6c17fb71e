/*
 * Wraps a Revit document and caches its title and path at construction. RefreshAsync re-reads
 * both, then raises Changed through the event dispatcher with a snapshot of the new values and the
 * caller's logger. Family documents are reported as not writable.
 */
using System;
using System.Threading.Tasks;
using Autodesk.Revit.DB;

namespace MaterialConversion
{
    public class DocumentInfo : DocumentKey
    {
        private readonly Autodesk.Revit.DB.Document document;
        private string name;
        private string filepath;
        private readonly bool canWrite;


        public DocumentInfo(Autodesk.Revit.DB.Document d)
        {
            document = d;
            Name = Document.Title;
            Filepath = Document.PathName;
            // Fixed at construction, since RefreshAsync does not re-check whether the document is
            // a family document.
            canWrite = !Document.IsFamilyDocument;
        }


        public Autodesk.Revit.DB.Document Document => document;


        public string Name
        {
            get => name;
            private set => name = value;
        }


        public string Filepath
        {
            get => filepath;
            private set => filepath = value;
        }


        public bool CanWrite => canWrite;


        /// <summary>
        /// Evaluated on every read, so it reports a document that became invalid after this wrapper
        /// was built.
        /// </summary>
        public bool IsInvalid => !Document.IsValidObject;


        public async Task RefreshAsync(Logger logger)
        {
            Name = Document.Title;
            Filepath = Document.PathName;
            await EventDispatcher.InvokeAsync<DocumentSnapshot>(Changed, this, new DocumentSnapshot {Filepath = Filepath, Name = Name}, logger);
        }

        public event ChangedHandler2<DocumentSnapshot> Changed;
    }
}
