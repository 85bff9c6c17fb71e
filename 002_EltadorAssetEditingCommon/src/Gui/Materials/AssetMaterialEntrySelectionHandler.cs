using System;
using Eltador.Gui.Materials;
using Eltador.Gui.Materials.DataImport;

namespace Eltador.AssetEditing.Common.Gui.Materials
{
    /// <summary>
    /// Raises EntrySelected synchronously on each call, even if the id is already selected.
    /// </summary>
    public class AssetMaterialEntrySelectionHandler : IMaterialEntrySelectionHandler
    {
        public event EventHandler<MaterialEntrySelectedEventArgs> EntrySelected;

        public void UpdateSelection(MaterialEntryIdentifier entryMaterialId)
        {
            EntrySelected?.Invoke(this, new MaterialEntrySelectedEventArgs(entryMaterialId));
        }
    }
}
