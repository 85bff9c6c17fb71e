/*
 * Event data naming the CAD document that a change concerns; the document is fixed at
 * construction.
 */
using Eltador.Cad.Documents;
using System;

namespace Eltador
{
    public class DocumentChangedEventArgs : EventArgs
    {
        public ICadDocument Document { get; }

        public DocumentChangedEventArgs(ICadDocument document)
        {
            Document = document;
        }
    }
}
