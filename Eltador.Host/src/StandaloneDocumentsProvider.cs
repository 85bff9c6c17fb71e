/*
 * A document set that is always empty. The active document is null and GetAllDocuments returns a
 * new zero-length array on every call. Each event has empty add and remove accessors, so handlers
 * are never stored and never called.
 */
using System;
using Eltador.Cad.Documents;

namespace Eltador.Host
{
    public class StandaloneDocumentsProvider : ICadDocuments
    {
        public ICadDocument ActiveDocument { get { return null; }}
        public event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged
        {
            add { }
            remove { }
        }

        public ICadDocument[] GetAllDocuments()
        {
            return new ICadDocument[0];
        }
        
        
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
        {
            add {}
            remove {}
        }
        
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed
        {
            add {}
            remove {}
        }
        
        public event EventHandler<DocumentRenamedEventArgs> DocumentRenamed
        {
            add {}
            remove {}
        }
        
        public event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanged
        {
            add {}
            remove {}
        }
    }
}
