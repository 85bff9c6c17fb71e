using System;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// One host document event, with the documents open right after it.
    /// </summary>
    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(DocumentEvent documentEvent, Document[] documents)
        {
            DocumentEvent = documentEvent;
            Documents = documents;
        }

        public DocumentEvent DocumentEvent { get; }

        public Document[] Documents { get; }
    }
}
