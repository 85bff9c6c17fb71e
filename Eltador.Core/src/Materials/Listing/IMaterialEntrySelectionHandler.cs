/*
 * Declares a selection update by entry id and an EntrySelected event.
 */
using System;

namespace Eltador.Materials.Listing
{
    public interface IMaterialEntrySelectionHandler
    {
        void UpdateSelection(MaterialEntryId entryMaterialId);

        event EventHandler<EntrySelectedEventArgs> EntrySelected;
    }
}
