using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Materials.Listing
{
    public interface IMaterialEntryProvider
    {
        /// <summary>
        /// Triggered when a new material has been added or an existing one has been updated
        /// </summary>
        event EventHandler<MaterialEntryChangeEventArgs> MaterialEntriesChanged;

        /// <summary>
        /// Triggered when the collection changes (e.g. element deleted, added, sorting changed, etc.)
        /// </summary>
        event EventHandler MaterialEntryCollectionChanged;

        /// <summary> Returns the list of material entries. </summary>
        /// <returns> material entries. </returns>
        Task<List<MaterialEntry>> GetEntriesAsync();
    }
}
