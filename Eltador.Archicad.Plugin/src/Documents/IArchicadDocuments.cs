/*
 * Extends the shared document contract with events for a document opening and for the active
 * document changing.
 */
using Eltador.Cad.Documents;

namespace Eltador.Archicad.Plugin.Documents;

public interface IArchicadDocuments : ICadDocuments
{
    event EventHandler<DocumentOpenedEventArgs> DocumentOpening;

    event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanging;
}
