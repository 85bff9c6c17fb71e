/*
 * Relays each UpdateSelection call to EntrySelected subscribers synchronously and keeps no
 * selection state, so selecting the same id twice raises two events.
 */
using System;
using Eltador.Gui.Materials;
using Eltador.Materials.Listing;

namespace Eltador.ContentTooling.Common.Gui.Materials
{
    public class AssetMaterialEntrySelectionHandler : IMaterialEntrySelectionHandler
    {
        public event EventHandler<EntrySelectedEventArgs> EntrySelected;

        public void UpdateSelection(MaterialEntryId entryMaterialId)
        {
            EntrySelected?.Invoke(this, new EntrySelectedEventArgs(entryMaterialId));
        }
    }
}
