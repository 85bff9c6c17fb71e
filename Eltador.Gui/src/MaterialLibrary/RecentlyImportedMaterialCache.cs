using System.Collections.Generic;
using System.Linq;
using Eltador.Materials.Listing;

namespace Eltador.Gui.MaterialLibrary
{
    /// <summary>
    /// The material entries the last library import brought into the document, newest import
    /// replacing the previous one.
    /// </summary>
    public class RecentlyImportedMaterialCache
    {
        private IReadOnlyList<MaterialEntryId> _recentlyImported = new MaterialEntryId[0];

        public IReadOnlyList<MaterialEntryId> RecentlyImported => _recentlyImported;

        public void AddToCache(IEnumerable<MaterialEntryId> importedMaterialIds)
        {
            _recentlyImported = importedMaterialIds.ToArray();
        }
    }
}
