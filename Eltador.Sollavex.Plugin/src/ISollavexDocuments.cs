using System;
using Eltador.Cad.Documents;

namespace Eltador.Sollavex.Plugin
{
    /// <summary>
    /// The host's documents, with the "-ing" events raised before each change lands.
    /// </summary>
    public interface ISollavexDocuments : ICadDocuments
    {
        event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanging;
        event EventHandler<DocumentOpenedEventArgs> DocumentOpening;
        event EventHandler<DocumentClosedEventArgs> DocumentClosing;
        event EventHandler<DocumentRenamedEventArgs> DocumentRenaming;
        event EventHandler<DocumentAccessChangedEventArgs> DocumentAccessChanging;
    }
}
